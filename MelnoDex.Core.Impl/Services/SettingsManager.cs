/*
 * Keeps the app settings (video store folder and notification flag) in one in-memory Settings
 * object. The object is read once from settings.dat under LocalApplicationData\MelnoDex when the
 * instance is built. Each property set writes it back through StorageManager with
 * DataContractSerializer. If the file is absent or cannot be deserialized, generated defaults are
 * used, and they stay in memory only until the first setter saves them. Changing the video store
 * root also broadcasts a VideoStoreChanged message after saving.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using MelnoDex.Core.IO;
using MelnoDex.Core.Messaging;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using GalaSoft.MvvmLight.Messaging;
using NExtensions.InversionOfControl;
using System;

namespace MelnoDex.Core.Impl.Services
{
    [Singleton]
    public class SettingsManager : ISettingsManager
    {
        private const string SETTINGS_FILE_NAME = "settings.dat";
        /// <summary>
        /// Static, so it is built once per process. LoadSettings and SaveSettings both use this
        /// full path, and SaveSettings creates its parent folder from it.
        /// </summary>
        private static string SettingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelnoDex", SETTINGS_FILE_NAME);

        /// <summary>
        /// Set by LoadSettings during construction. Every property reads and writes this instance,
        /// so the file is only a persisted copy of it.
        /// </summary>
        private Settings currentSettings;

        public SettingsManager()
        {
            LoadSettings();
        }

        public string VideoStoreRoot
        {
            get { return currentSettings.VideoStoreRoot; }
            // There is no equality check, so assigning the same path still rewrites the file and
            // sends the message. Saving comes first, so a handler of the message that reads the
            // settings file sees the new value.
            set
            {
                currentSettings.VideoStoreRoot = value;
                SaveSettings();
                IoC.Get<IMessenger>().Send(new VideoStoreChanged());
            }
        }

        public bool DisplayNotifications
        {
            get { return currentSettings.DisplayNotifications; }
            set
            {
                currentSettings.DisplayNotifications = value;
                SaveSettings();
            }
        }
        private Settings GenerateDefaultSettings()
        {
            return new Settings
            {
                VideoStoreRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "MelnoDex.Player"),
                DisplayNotifications = true
            };
        }
        /// <summary>
        /// Any deserialization error inside the callback is swallowed and replaced by defaults.
        /// Those defaults are not written back here.
        /// </summary>
        private void LoadSettings()
        {
            if(IoC.Get<StorageManager>().FileExists(SettingsFilePath))
            {
                IoC.Get<StorageManager>().OpenFileAndDo(SettingsFilePath, FileMode.Open, (file) =>
                                                                                             {
                                                                                                 try
                                                                                                 {
                                                                                                     DataContractSerializer serializer = new DataContractSerializer(typeof(Settings));
                                                                                                     currentSettings = serializer.ReadObject(file) as Settings;
                                                                                                 }
                                                                                                 catch
                                                                                                 {
                                                                                                     currentSettings = GenerateDefaultSettings();
                                                                                                 }
                                                                                             });
            }
            else
            {
                currentSettings = GenerateDefaultSettings();
            }
        }

        public string Version
        {
            get
            {
                try
                {
                    return Application.Current.GetType().Assembly.ToString().Split(',')[1].Split('=')[1];
                }
                catch
                {
                    // Any failure, such as no current Application or a name in another format,
                    // yields an empty string instead of an exception.
                    return string.Empty;
                }
            }
        }
        private void SaveSettings()
        {
            // File.Open does not create missing folders (first run), so the folder is created first.
            IoC.Get<StorageManager>().CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
            // Truncate throws on a missing file, so it is chosen only when the file exists. It
            // discards the old contents, so a shorter payload leaves no trailing bytes of the
            // previous XML. A missing file is opened with OpenOrCreate instead.
            IoC.Get<StorageManager>().OpenFileAndDo(SettingsFilePath, IoC.Get<StorageManager>().FileExists(SettingsFilePath) ? FileMode.Truncate : FileMode.OpenOrCreate, (file) =>
                                                                                                                                                                          {
                                                                                                                                                                              DataContractSerializer serializer = new DataContractSerializer(typeof(Settings));
                                                                                                                                                                              serializer.WriteObject(file, currentSettings);
                                                                                                                                                                          });
        }
    }
}
