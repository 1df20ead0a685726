/*
 * Splits a stored backslash-separated file name into its folder and file parts.
 */
using System;
using System.Collections.Generic;


namespace Utilities
{
    public class FileManager
    {
        private string sldFileName = string.Empty;
        private string mpkFileName = string.Empty;

        public FileManager()
        {
        }

        #region --Properties

        public string MPKFileName
        {
            get { return mpkFileName; }
            set { mpkFileName = value; }
        }

        /// <summary>
        /// For "C:\a\b.mpk" the last backslash is at index 4, so Remove(5) keeps "C:\a\" with its
        /// separator; with no backslash, i is -1 and the path is empty.
        /// </summary>
        public string MPKPath
        {
            get
            {
                string path = string.Empty;
                if (MPKFileName.Length >= 0)
                {
                    int i = MPKFileName.LastIndexOf("\\");
                    path = MPKFileName.Remove(i + 1);
                }
                return path;
            }
        }

        /// <summary>
        /// Substring(i + 1) gives "b.mpk" here, or the whole name when no backslash exists.
        /// </summary>
        public string MPKFile
        {
            get
            {
                string fileName = string.Empty;
                if (MPKFileName.Length >= 0)
                {
                    int i = MPKFileName.LastIndexOf("\\");
                    fileName = MPKFileName.Substring(i + 1);
                }
                return fileName;
            }
        }

        #endregion
    }
}
