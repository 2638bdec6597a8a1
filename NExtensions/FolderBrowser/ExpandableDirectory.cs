using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace NExtensions.FolderBrowser
{
    /// <summary>
    /// Represente a folder and a convenient interface
    /// to load subDirectories for binding
    /// </summary>
    public class ExpandableDirectory
    {
        private DirectoryInfo dirInfo;


        public ExpandableDirectory(DirectoryInfo info)
        {
            dirInfo = info;
        }


        /// <summary>
        /// Absolute path
        /// </summary>
        internal string FullPath
        {
            get { return dirInfo.FullName; }
        }


        /// <summary>
        /// Name of the current directory ("Desktop", "Windows", "Users"...)
        /// </summary>
        public string Name
        {
            get { return dirInfo.Name; }
        }


        /// <summary>
        /// Attributes of the folder (Hidden, ReadOnly...)
        /// </summary>
        public FileAttributes Attributes
        {
            get { return dirInfo.Attributes; }
        }


        /// <summary>
        /// The sub directories
        /// </summary>
        public IEnumerable<ExpandableDirectory> SubDirectories
        {
            // Reread from disk on every get, and hidden folders are left out. The top level built
            // in LoadTree is not filtered this way.
            get
            {
                return dirInfo.EnumerateDirectories()
                    .Where(a => !((a.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden))
                    .Select(a => new ExpandableDirectory(a)).ToArray();
            }
        }


        /// <summary>
        /// Only Name is compared, so folders with the same name under different parents are equal.
        /// The new nodes built in LoadTree match tree items only through this override.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherDir = obj as ExpandableDirectory;
            if (otherDir != null && otherDir.Name == Name)
                return true;
            return base.Equals(obj);
        }


        public override int GetHashCode()
        {
            // Name, as Equals compares, so equal nodes give the same hash code.
            return Name.GetHashCode();
        }
    }
}
