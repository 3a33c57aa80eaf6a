using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DALSATIX.Net.Ftp
{
    /// <summary>
    /// One entry of a detailed FTP listing, read from a Unix "ls -l" line or an MS-DOS (IIS) line.
    /// </summary>
    public class FileInfo
    {
        #region Internal Variables

        static readonly Regex s_unixLine = new Regex(@"^(?<type>[-dlbcps])\S{9}\S*\s+[0-9]+\s+\S+\s+\S+\s+(?<size>[0-9]+)\s+(?<month>[A-Za-z]{3})\s+(?<day>[0-9]{1,2})\s+((?<time>[0-9]{1,2}:[0-9]{2})|(?<year>[0-9]{4})) (?<name>.+)$");
        static readonly Regex s_dosLine = new Regex(@"^(?<date>[0-9]{2}-[0-9]{2}-[0-9]{2,4})\s+(?<time>[0-9]{1,2}:[0-9]{2}[AP]M)\s+((?<dir><DIR>)|(?<size>[0-9]+))\s+(?<name>.+)$");

        readonly string m_filename;
        readonly string m_fullName;
        readonly long m_size;
        readonly DateTime m_fileDateTime;
        readonly bool m_isDirectory;

        #endregion

        #region Constructors

        /// <summary>
        /// Reads one listing line; a line in neither form throws FormatException.
        /// </summary>
        /// <param name="line">One line of the server's LIST reply.</param>
        /// <param name="directory">The directory the line was listed from.</param>
        public FileInfo(string line, string directory)
        {
            Match unix = s_unixLine.Match(line);
            Match dos;
            if (unix.Success)
            {
                // a time with no year means the current year
                string year = unix.Groups["year"].Success ? unix.Groups["year"].Value : DateTime.Now.Year.ToString();
                string time = unix.Groups["time"].Success ? unix.Groups["time"].Value : "0:00";
                m_fileDateTime = DateTime.ParseExact($"{unix.Groups["month"].Value} {unix.Groups["day"].Value} {year} {time}", "MMM d yyyy H:mm", CultureInfo.InvariantCulture);
                m_isDirectory = unix.Groups["type"].Value == "d";
                m_size = long.Parse(unix.Groups["size"].Value);
                m_filename = unix.Groups["name"].Value;
            }
            else if ((dos = s_dosLine.Match(line)).Success)
            {
                m_fileDateTime = DateTime.ParseExact($"{dos.Groups["date"].Value} {dos.Groups["time"].Value}", new[] { "MM-dd-yy h:mmtt", "MM-dd-yyyy h:mmtt" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                m_isDirectory = dos.Groups["dir"].Success;
                m_size = m_isDirectory ? 0 : long.Parse(dos.Groups["size"].Value);
                m_filename = dos.Groups["name"].Value;
            }
            else
            {
                throw new FormatException($"Not a listing line: {line}");
            }

            m_fullName = $"{directory}{(directory.EndsWith("/") ? "" : "/")}{m_filename}";
        }

        #endregion

        #region Public Properties

        public string Filename => m_filename;

        /// <summary>The directory and the filename, joined by one '/'.</summary>
        public string FullName => m_fullName;

        public long Size => m_size;

        public DateTime FileDateTime => m_fileDateTime;

        public bool IsDirectory => m_isDirectory;

        #endregion
    }
}
