using System;
using System.Collections.Generic;

namespace DALSATIX.Net.Ftp
{
    /// <summary>
    /// The entries of a detailed FTP listing, one per line that FileInfo can read.
    /// </summary>
    public class DirectoryCollection : List<FileInfo>
    {
        #region Constructors

        /// <param name="listing">The server's LIST reply, its lines separated by '\r'.</param>
        /// <param name="directory">The directory that was listed.</param>
        public DirectoryCollection(string listing, string directory)
        {
            foreach (string line in listing.Split('\r'))
            {
                try
                {
                    Add(new FileInfo(line, directory));
                }
                catch (FormatException)
                {
                    // blank lines, "total" lines and lines in neither form are skipped
                }
            }
        }

        #endregion
    }
}
