/*
 * Loads six connection and heartbeat settings from an XML resource in the MelnoDex.Core.Impl
 * assembly and exposes them through IMelnoDexConfiguration. The class carries the [Singleton]
 * attribute, and Initialize must run before the properties are read, since until then they hold
 * null or zero.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using MelnoDex.Core.Configuration;
using NExtensions.InversionOfControl;
using System.Xml.Linq;

namespace MelnoDex.Core.Impl.Configuration
{
    [Singleton]
    public class MelnoDexConfiguration : IMelnoDexConfiguration
    {
        private const string CONFIGURATION_FILE_NAME = "Configuration/Configuration.xml";

        public string MelnoDexServiceHost
        {
            get;
            set;
        }

        public string HeartBeatIV
        {
            get;
            set;
        }

        public string HeartBeatKey
        {
            get;
            set;
        }

        public int HeartBeatPingFrequency
        {
            get;
            set;
        }

        public string HeartBeatServiceHost
        {
            get;
            set;
        }

        public int HeartBeatServicePortNumber
        {
            get;
            set;
        }

        public void Initialize()
        {
            var resourceInfo = Application.GetResourceStream(new Uri("/MelnoDex.Core.Impl;component/Configuration/Configuration.xml", UriKind.Relative));
            XDocument document;
            // The stream is disposed once XDocument.Load has read it completely, so the element
            // lookups below work only on the in-memory tree.
            using (resourceInfo.Stream)
            {
                document = XDocument.Load(resourceInfo.Stream);
            }
            this.MelnoDexServiceHost = (string)document.Root.Element("MelnoDexServiceHost");
            // Explicit XElement casts differ on a missing element: the string casts give null, but
            // the int casts throw, so both integer elements must be present and hold valid
            // integers.
            this.HeartBeatPingFrequency = (int)document.Root.Element("HeartBeatPingFrequency");
            this.HeartBeatServiceHost = (string)document.Root.Element("HeartBeatServiceHost");
            this.HeartBeatServicePortNumber = (int)document.Root.Element("HeartBeatServicePortNumber");
            this.HeartBeatKey = (string)document.Root.Element("HeartBeatKey");
            this.HeartBeatIV = (string)document.Root.Element("HeartBeatIV");

        }

    }
}
