// Stand-in for Silverlight's IsolatedStorageSettings: application settings kept in a file of the user's isolated store.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Keeps each setting as one tab-separated line of key, assembly-qualified type name and
    /// invariant-culture text from that type's TypeDescriptor converter. The file is read only on
    /// the first ApplicationSettings get, and lines whose type does not resolve are skipped. Save
    /// rewrites the whole file from the dictionary.
    /// </summary>
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;

        private IsolatedStorageSettings()
        {
        }

        /// <summary>The settings saved by the last Save, read back once (each line: key, type, value).</summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (store.FileExists(FileName))
                        {
                            using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                            {
                                string line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    var parts = line.Split('\t');
                                    var type = Type.GetType(parts[1]);
                                    if (type != null)
                                    {
                                        applicationSettings[parts[0]] = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(parts[2]);
                                    }
                                }
                            }
                        }
                    }
                }
                return applicationSettings;
            }
        }

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(FileName)))
            {
                foreach (var pair in this)
                {
                    var converter = TypeDescriptor.GetConverter(pair.Value.GetType());
                    writer.WriteLine(pair.Key + "\t" + pair.Value.GetType().AssemblyQualifiedName + "\t" + converter.ConvertToInvariantString(pair.Value));
                }
            }
        }
    }
}
