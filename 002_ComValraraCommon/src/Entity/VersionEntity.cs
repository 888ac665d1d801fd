/*
 * Describes a version manifest: VersionEntity holds a version string and a list of VersionFileInfo
 * entries, each naming one file by version, URL, file name and directory.
 */
namespace Com.Valrara.Common.Entity
{
    using System.Collections.Generic;

    public class VersionEntity
    {
        #region Public Properties

        private string verison;

        public string Verison
        {
            get { return verison; }
            set { verison = value; }
        }

        private List<VersionFileInfo> files;

        /// <summary>
        /// Has no initializer, so Files is null until set; check it before iterating.
        /// </summary>
        public List<VersionFileInfo> Files
        {
            get { return files; }
            set { files = value; }
        }

        #endregion Public Properties
    }

    /// <summary>
    /// One file entry in the manifest; each property is a plain get/set over its own backing field.
    /// </summary>
    public class VersionFileInfo
    {
        #region Public Properties

        private string version;

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        private string url;

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        private string dir;

        public string Dir
        {
            get { return dir; }
            set { dir = value; }
        }

        #endregion Public Properties
    }
}
