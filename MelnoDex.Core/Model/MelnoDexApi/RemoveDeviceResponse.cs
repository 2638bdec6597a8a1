/*
 * Reads a removeDevice XML reply by hand through IXmlSerializable and maps its three child
 * elements onto IsSuccess, Message and RemoveDeviceStatus. WriteXml writes nothing, so serializing
 * an instance produces no child content.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace MelnoDex.Core.Model.MelnoDexApi
{
    [XmlRoot(Namespace = "", ElementName = "removeDevice")]
    public class RemoveDeviceResponse : IXmlSerializable
    {
        public RemoveDeviceStatus RemoveDeviceStatus { get; private set; }

        public bool IsSuccess { get; private set; }

        public string Message { get; private set; }


        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The children must come in exactly the order bl_ok, str_erreur, const_status, each
            // holding text; any other element name at a step makes ReadStartElement throw.
            reader.ReadStartElement("removeDevice");

            reader.ReadStartElement("bl_ok");
            var bl_ok = reader.ReadContentAsString();

            // Only the exact text 1 counts as success; true or 0 both give false.
            IsSuccess = bl_ok == "1";

            reader.ReadEndElement();

            reader.ReadStartElement("str_erreur");
            Message = reader.ReadContentAsString();
            reader.ReadEndElement();

            reader.ReadStartElement("const_status");
            var status = reader.ReadContentAsString();

            // A status outside these three cases leaves RemoveDeviceStatus at its default value.
            switch (status)
            {
                case "UNKNOW_DEVICE":
                    RemoveDeviceStatus = RemoveDeviceStatus.UnknowDevices;
                    break;

                case "TOO_MANY_CHANGES":
                    RemoveDeviceStatus = RemoveDeviceStatus.TooManyDevices;
                    break;

                case "DEVICE_HAS_LICENCE":
                    RemoveDeviceStatus = RemoveDeviceStatus.LicenceExist;
                    break;
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
        }
    }
}
