/*
 * Wraps FtpWebRequest to list, upload, download, delete, rename and size-check files and to create
 * or remove directories on a single FTP host, each in a blocking and a Task-based form. Every
 * operation resolves a remote path from the caller's argument and CurrentDirectory, prefixes
 * Hostname, gets a fresh request from GetRequest with credentials built from Username and
 * Password, sets the FTP method, and reads the reply through GetStringResponse or GetSize. The
 * instance keeps the host, the credentials, the working directory and m_lastDirectory, which
 * GetDirectory writes and the listing methods pass on to DirectoryCollection. Downloads raise
 * Progress after each chunk, most commands report failure as false, and invalid arguments raise
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace DALSATIX.Net.Ftp
{
    /// <summary>
    /// Holds no open connection between calls; each public operation builds and sends one or more
    /// requests of its own, so the only state carried from call to call is the host, the
    /// credentials, the working directory and the last listed directory.
    /// </summary>
    public class FtpClient
    {

        #region Internal Variables

        /// <summary>
        /// Directory named by the most recent listing request; GetDirectory writes it just before
        /// the request is sent, and ListDirectoryDetail and ListDirectoryDetailAsync hand it to
        /// DirectoryCollection together with the raw listing text.
        /// </summary>
        string m_lastDirectory;

        #endregion

        #region Constructors

        public FtpClient()
        {
            // Starts empty; only GetDirectory assigns it later.
            m_lastDirectory = "";
            // Root is the default working directory; because it already ends in a slash, the
            // CurrentDirectory getter returns it as "/" with nothing appended.
            m_currentDirectory = "/";
        }

        /// <summary>
        /// Username and Password stay unassigned here; the Username getter supplies its own
        /// default.
        /// </summary>
        public FtpClient(string hostname)
        {
            m_lastDirectory = "";
            m_currentDirectory = "/";
            m_hostname = hostname;
        }

        public FtpClient(string hostname, string username, string password)
        {
            m_lastDirectory = "";
            m_currentDirectory = "/";

            m_hostname = hostname;
            m_username = username;
            // Assigned through the property setter, which stores the value unchanged in
            // m_password.
            Password = password;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised only by the Download and DownloadAsync string-and-FileInfo overloads, once after
        /// every chunk including the final zero-length read; exceptions thrown by handlers are
        /// caught and ignored, so a subscriber cannot abort a transfer.
        /// </summary>
        public event ProgressEventHandler Progress;

        /// <summary>
        /// Nested inside FtpClient, so subscribers name this type as
        /// FtpClient.ProgressEventHandler.
        /// </summary>
        public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

        #endregion

        #region Public Methods

        /// <summary>
        /// Lists the files that are in the specified directory.
        /// </summary>
        /// <param name="directory">The directory to check.</param>
        /// <returns></returns>
        public List<string> ListDirectory(string directory = "")
        {
            // create request
            FtpWebRequest ftp = GetRequest(GetDirectory(directory));

            // Set request to do simple list
            ftp.Method = WebRequestMethods.Ftp.ListDirectory;

            // The name-only listing comes back as one string with each entry ending in CRLF; for
            // example "a.txt\r\nb.txt\r\n" becomes "a.txt\rb.txt\r" after the replace and
            // "a.txt\rb.txt" after the trim.
            string str = GetStringResponse(ftp);

            // replace CRLF to CR, remove last instance
            str = str.Replace("\r\n", "\r").TrimEnd('\r');

            // split the string into a list
            List<string> result = new List<string>();
            // The trimmed example splits into "a.txt" and "b.txt"; an empty reply body splits into
            // one empty string, so the list then holds a single "" entry rather than none.
            result.AddRange(str.Split('\r'));

            return result;
        }

        /// <summary>
        /// Lists the files that are in the specified directory, asynchronously.
        /// </summary>
        /// <param name="directory">The directory to check.</param>
        /// <returns></returns>
        public async Task<List<string>> ListDirectoryAsync(string directory = "")
        {
            // create request
            FtpWebRequest ftp = GetRequest(GetDirectory(directory));

            // Set request to do simple list
            ftp.Method = WebRequestMethods.Ftp.ListDirectory;

            // Same parsing as ListDirectory; only the request and the read of the body are
            // awaited.
            string str = await GetStringResponseAsync(ftp);

            // replace CRLF to CR, remove last instance
            str = str.Replace("\r\n", "\r").TrimEnd('\r');

            // split the string into a list
            List<string> result = new List<string>();
            result.AddRange(str.Split('\r'));

            return result;
        }

        /// <summary>
        /// Lists the files that are in the specified directory, with sizes, dates, and other details.
        /// </summary>
        /// <param name="directory">The directory to check.</param>
        /// <returns></returns>
        public DirectoryCollection ListDirectoryDetail(string directory = "")
        {
            // create request
            FtpWebRequest ftp = GetRequest(GetDirectory(directory));

            // Set request to give a detailed listing
            ftp.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

            // The detailed listing arrives in the server's own line format, one entry per line;
            // interpreting the columns is left to DirectoryCollection.
            string str = GetStringResponse(ftp);

            // replace CRLF to CR, remove last instance
            str = str.Replace("\r\n", "\r").TrimEnd('\r');

            // m_lastDirectory was just set by GetDirectory in this same call, so the collection
            // receives the directory that was listed: the argument as given, or CurrentDirectory
            // with its trailing slash when no argument was passed.
            return new DirectoryCollection(str, m_lastDirectory);
        }

        /// <summary>
        /// Lists the files that are in the specified directory, with sizes, dates, and other details, asynchronously.
        /// </summary>
        /// <param name="directory">The directory to check.</param>
        /// <returns></returns>
        public async Task<DirectoryCollection> ListDirectoryDetailAsync(string directory = "")
        {
            // create request
            FtpWebRequest ftp = GetRequest(GetDirectory(directory));

            // Set request to give a detailed listing
            ftp.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

            string str = await GetStringResponseAsync(ftp);

            // replace CRLF to CR, remove last instance
            str = str.Replace("\r\n", "\r").TrimEnd('\r');

            // Same as the synchronous version: m_lastDirectory was written by GetDirectory before
            // the awaited request.
            return new DirectoryCollection(str, m_lastDirectory);
        }

        /// <summary>
        /// Uploads the specified file to the ftp server.
        /// </summary>
        /// <param name="localFilename">The local filename to upload</param>
        /// <param name="targetFilename">(optional) The target filename. This can include directories, and if not specified it defaults to the local filename without directory info.</param>
        public bool Upload(string localFilename, string targetFilename = "")
        {
            // check file exists
            if (!File.Exists(localFilename))
                throw new ApplicationException("File " + localFilename + " not found");

            // get file info
            System.IO.FileInfo fi = new System.IO.FileInfo(localFilename);

            // A missing local file raises ApplicationException above instead of returning false,
            // so false from the overload below means only a transfer failure.
            return Upload(fi, targetFilename);
        }

        /// <summary>
        /// Uploads the specified file to the ftp server.
        /// </summary>
        /// <param name="fi">The file to upload .</param>
        /// <param name="targetFilename">(optional) The target filename. This can include directories, and if not specified it defaults to the local filename without directory info.</param>
        public bool Upload(System.IO.FileInfo fi, string targetFilename = "")
        {
            // determine target file
            string target;
            // Trim on a null string throws, so targetFilename must be a string even though it
            // defaults to "". With CurrentDirectory "/pub/" and fi.Name "a.txt": "" gives
            // "/pub/a.txt"; "in/b.txt" gives "/in/b.txt", resolved from the root and not from the
            // current directory; "b.txt" gives "/pub/b.txt".
            if (targetFilename.Trim().IsNullOrEmpty())
                // just use local name
                target = $"{CurrentDirectory}{fi.Name}";
            else if (targetFilename.Contains('/'))
                // target contains filename with directory - use it
                target = AdjustDir(targetFilename);
            else
                // target is local filename with no directory
                target = $"{CurrentDirectory}{targetFilename}";

            // build target url
            string URI = $"{Hostname}{target}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to UPLOAD
            ftp.Method = WebRequestMethods.Ftp.UploadFile;

            // Set values for transfer
            ftp.UseBinary = true;
            // Binary mode sends the bytes unchanged, and the declared length matches the local
            // file size taken from FileInfo.
            ftp.ContentLength = fi.Length;

            // set buffer size
            int buffLength = 2048;
            // The buffer size doubles as the loop's stop condition below, so changing it changes
            // when the loop ends.
            byte[] buff = new byte[buffLength];

            // open source file and destination streams
            int contentLen;
            // The using disposes the file stream and the finally below closes it as well, so the
            // file is released on success and on failure.
            using (FileStream fs = fi.OpenRead())
            {
                // Getting the request stream is the step that contacts the server, so it sits
                // inside the try with the writes; returning false from the catch still runs the
                // finally and the using.
                try
                {
                    // stream the data to be uploaded
                    using (Stream strm = ftp.GetRequestStream())
                    {
                        // The loop stops after the first read that returns fewer bytes than the
                        // buffer holds: a 5000-byte file reads 2048, 2048 and 904, and the 904
                        // ends it; a 4096-byte file reads 2048, 2048 and 0, and the last write of
                        // zero bytes adds nothing.
                        do
                        {
                            // read from the file stream 2k at a time
                            contentLen = fs.Read(buff, 0, buffLength);

                            // copy to the contents to the file
                            strm.Write(buff, 0, contentLen);
                        }
                        while (contentLen >= buffLength);

                        // Closing the request stream ends the upload; the server's reply is never
                        // read, so success here means every write completed without an exception.
                        strm.Close();
                    }
                }
                catch
                {
                    // the connection, login or write failed, so the upload did not happen
                    return false;
                }
                finally
                {
                    // close file
                    fs.Close();
                }
            }

            // success
            return true;
        }

        /// <summary>
        /// Downloads the specified file from the FTP server.
        /// </summary>
        /// <param name="sourceFilename">The file to download.</param>
        /// <param name="localFilename">The local filename to save the file as.</param>
        /// <param name="permitOverwrite">Determines if the file will be overwritten if it exists.</param>
        /// <returns>True/False if the file downloaded successfully (Note that progress events will be raised during download).</returns>
        public bool Download(string sourceFilename, string localFilename, bool permitOverwrite = false)
        {
            // FileInfo only wraps the path; the local file does not need to exist yet.
            System.IO.FileInfo fi = new System.IO.FileInfo(localFilename);
            // Every string and FileInfo overload of Download ends in Download(string, FileInfo,
            // bool), which does the transfer.
            return Download(sourceFilename, fi, permitOverwrite);
        }

        /// <summary>
        /// Asynchronously downloads the specified file from the FTP server.
        /// </summary>
        /// <param name="sourceFilename">The file to download.</param>
        /// <param name="localFilename">The local filename to save the file as.</param>
        /// <param name="permitOverwrite">Determines if the file will be overwritten if it exists.</param>
        /// <returns>True/False if the file downloaded successfully (Note that progress events will be raised during download).</returns>
        public async Task<bool> DownloadAsync(string sourceFilename, string localFilename, bool permitOverwrite = false)
        {
            // The async overloads funnel the same way into DownloadAsync(string, FileInfo, bool).
            System.IO.FileInfo fi = new System.IO.FileInfo(localFilename);
            return await DownloadAsync(sourceFilename, fi, permitOverwrite);
        }

        /// <summary>
        /// Downloads the specified file from the FTP server.
        /// </summary>
        /// <param name="file">The file to download.</param>
        /// <param name="localFilename">The local filename to save the file as.</param>
        /// <param name="permitOverwrite">Determines if the file will be overwritten if it exists.</param>
        /// <returns>True/False if the file downloaded successfully (Note that progress events will be raised during download).</returns>
        public bool Download(FileInfo file, string localFilename, bool permitOverwrite = false)
        {
            // Passes FullName, the FileInfo's absolute local path, as the remote source name, then
            // continues through the string-and-string overload.
            return Download(file.FullName, localFilename, permitOverwrite);
        }

        /// <summary>
        /// Asynchronously downloads the specified file from the FTP server.
        /// </summary>
        /// <param name="file">The file to download.</param>
        /// <param name="localFilename">The local filename to save the file as.</param>
        /// <param name="permitOverwrite">Determines if the file will be overwritten if it exists.</param>
        /// <returns>True/False if the file downloaded successfully (Note that progress events will be raised during download).</returns>
        public async Task<bool> DownloadAsync(FileInfo file, string localFilename, bool permitOverwrite = false)
        {
            // Passes FullName as the remote source name and continues through the async
            // string-and-string overload.
            return await DownloadAsync(file.FullName, localFilename, permitOverwrite);
        }

        /// <summary>
        /// Downloads the specified file from the FTP server.
        /// </summary>
        /// <param name="file">The file to download.</param>
        /// <param name="localFI">The local file to save the file to.</param>
        /// <param name="permitOverwrite">Determines if the file will be overwritten if it exists.</param>
        /// <returns>True/False if the file downloaded successfully (Note that progress events will be raised during download).</returns>
        public bool Download(FileInfo file, System.IO.FileInfo localFI, bool permitOverwrite = false)
        {
            // Passes FullName as the remote source name straight to the string-and-FileInfo
            // overload.
            return Download(file.FullName, localFI, permitOverwrite);
        }

        /// <summary>
        /// Asynchronously downloads the specified file from the FTP server.
        /// </summary>
        /// <param name="file">The file to download.</param>
        /// <param name="localFI">The local file to save the file to.</param>
        /// <param name="permitOverwrite">Determines if the file will be overwritten if it exists.</param>
        /// <returns>True/False if the file downloaded successfully (Note that progress events will be raised during download).</returns>
        public async Task<bool> DownloadAsync(FileInfo file, System.IO.FileInfo localFI, bool permitOverwrite = false)
        {
            // Passes FullName as the remote source name straight to the async string-and-FileInfo
            // overload.
            return await DownloadAsync(file.FullName, localFI, permitOverwrite);
        }

        /// <summary>
        /// Downloads the specified file from the FTP server.
        /// </summary>
        /// <param name="sourceFilename">The file to download.</param>
        /// <param name="targetFI">The local file to save the file to.</param>
        /// <param name="permitOverwrite">Determines if the file will be overwritten if it exists.</param>
        /// <returns>True/False if the file downloaded successfully (Note that progress events will be raised during download).</returns>
        public bool Download(string sourceFilename, System.IO.FileInfo targetFI, bool permitOverwrite = false)
        {
            // check target file existance
            if (targetFI.Exists & !permitOverwrite)
                throw new ApplicationException("Target file already exists");

            // ensure source not null
            if (sourceFilename.Trim().IsNullOrEmpty())
                throw new ApplicationException("File not specified");

            // determine target file
            string target;
            // Both checks above run before any network traffic, and the single & evaluates both
            // operands. The source then resolves like GetFullPath: "docs/r.pdf" becomes
            // "/docs/r.pdf", while "r.pdf" is appended to CurrentDirectory.
            if (sourceFilename.Contains('/'))
                // filename includes directory - use it
                target = AdjustDir(sourceFilename);
            else
                // filename without directory
                target = $"{CurrentDirectory}{sourceFilename}";

            // build target url
            string URI = $"{Hostname}{target}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to DOWNLOAD the file
            ftp.Method = WebRequestMethods.Ftp.DownloadFile;

            // Set values for transfer
            ftp.UseBinary = true;

            // Only WebException is turned into false here; other exceptions, such as local IO
            // errors, reach the caller.
            try
            {
                // open request
                using (FtpWebResponse resp = (FtpWebResponse)ftp.GetResponse())
                {
                    // The server has already accepted the download by this point; the local file
                    // is created only after that, so a missing remote file leaves no empty local
                    // file behind.
                    using (Stream respStm = resp.GetResponseStream())
                    {
                        // prepare local file, emptied if it exists
                        using (FileStream destFile = targetFI.Create())
                        {
                            // GetFileSize inside this try sends a separate SIZE request while the
                            // data connection is open; its result is used only for Progress. Any
                            // failure after the local file is created deletes the partial file and
                            // rethrows, and a rethrown WebException is then caught by the outer
                            // handler and returned as false.
                            try
                            {
                                // get size
                                long size = GetFileSize(sourceFilename);

                                // 2k buffer
                                byte[] buffer = new byte[2048];
                                // The loop ends only on a read that returns zero bytes, so the
                                // last pass writes nothing and still raises Progress, reporting
                                // totalLen equal to the full byte count.
                                int iterationLen = 0;
                                // Running total of bytes written, reported with the SIZE result in
                                // every Progress event.
                                long totalLen = 0;

                                // read and write file
                                do
                                {
                                    // read the raw text from the file
                                    iterationLen = respStm.Read(buffer, 0, buffer.Length);

                                    // write to local file
                                    destFile.Write(buffer, 0, iterationLen);

                                    // add to count
                                    totalLen += iterationLen;

                                    // Handler exceptions are deliberately discarded so a faulty
                                    // subscriber cannot interrupt the transfer.
                                    try
                                    {
                                        // raise progress event
                                        Progress?.Invoke(this, new ProgressEventArgs(totalLen, size));
                                    }
                                    catch
                                    {
                                    }
                                }
                                while (iterationLen != 0); // continue until then of file

                                // close streams
                                respStm.Close();
                                // Flush pushes any buffered bytes to disk before the stream is
                                // closed; the later dispose by using finds it already closed.
                                destFile.Flush();
                                // Closing here on success mirrors the close in the catch, where
                                // the file has to be released before it can be deleted.
                                destFile.Close();
                            }
                            catch (Exception ex)
                            {
                                // something went wrong - close, delete destination file
                                destFile.Close();
                                // The stream was closed first so the file is not held open when it
                                // is deleted; the bare throw keeps the original stack trace.
                                targetFI.Delete();

                                // throw excepton to caller
                                throw;
                            }
                        }

                        // Close stream
                        respStm.Close();
                    }

                    // close response
                    resp.Close();
                }
            }
            catch (WebException e)
            {
                // capture exceptions (including FTP Not Found)
                Console.WriteLine(e.Message);
                // Covers failures such as a missing remote file or a refused login, and also
                // WebExceptions rethrown from the inner catch after the partial file was deleted;
                // the message is only written to the console.
                return false;
            }

            // success
            return true;
        }

        /// <summary>
        /// Async counterpart of Download(string, FileInfo, bool) with the same checks, path rules
        /// and cleanup; it differs in awaiting the response and the size request, in setting a read
        /// timeout, in yielding between chunks, and in returning false on WebException without
        /// writing to the console.
        /// </summary>
        public async Task<bool> DownloadAsync(string sourceFilename, System.IO.FileInfo targetFI, bool permitOverwrite = false)
        {
            // check target file existance
            if (targetFI.Exists & !permitOverwrite)
                throw new ApplicationException("Target file already exists");

            // ensure source not null
            if (sourceFilename.Trim().IsNullOrEmpty())
                throw new ApplicationException("File not specified");

            // determine target file
            string target;
            // Same resolution as the synchronous version: a name containing '/' is made absolute,
            // otherwise it is appended to CurrentDirectory.
            if (sourceFilename.Contains('/'))
                // filename includes directory - use it
                target = AdjustDir(sourceFilename);
            else
                // filename without directory
                target = $"{CurrentDirectory}{sourceFilename}";

            // build target url
            string URI = $"{Hostname}{target}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to DOWNLOAD the file
            ftp.Method = WebRequestMethods.Ftp.DownloadFile;

            // Set values for transfer
            ftp.UseBinary = true;

            // Only WebException becomes false; everything else propagates to the awaiting caller.
            try
            {
                // open request
                using (FtpWebResponse resp = (FtpWebResponse)await ftp.GetResponseAsync())
                {
                    // The local file is created only after the awaited response succeeds, so a
                    // refused download leaves no file behind.
                    using (Stream respStm = resp.GetResponseStream())
                    {
                        // prepare local file, emptied if it exists
                        using (FileStream destFile = targetFI.Create())
                        {
                            // As in the synchronous version, a failure after the local file exists
                            // deletes it and rethrows; the size comes from a second, awaited SIZE
                            // request.
                            try
                            {
                                // get size
                                long size = await GetFileSizeAsync(sourceFilename);

                                // 2k buffer
                                byte[] buffer = new byte[2048];
                                // Byte count of the latest read; zero signals the end of the data
                                // stream.
                                int iterationLen = 0;
                                // Cumulative byte count reported in every Progress event.
                                long totalLen = 0;

                                // set read timeout
                                respStm.ReadTimeout = 10000;
                                // Reads on the response stream are blocking calls bounded by the
                                // 10000 ms timeout set above; a read that waits longer throws, and
                                // the inner catch then deletes the partial file.
                                do
                                {
                                    iterationLen = respStm.Read(buffer, 0, buffer.Length);
                                    // Skips the write for the final zero-byte read.
                                    if (iterationLen > 0)
                                        destFile.Write(buffer, 0, iterationLen);
                                    // Yields back to the awaiting caller after every chunk; a 1 MB
                                    // file (1048576 bytes) passes through 512 of these waits, each
                                    // at least as long as the timer allows.
                                    await Task.Delay(1);

                                    // Zero is added on the last pass, so the final Progress
                                    // reports the same total as the one before it.
                                    totalLen += iterationLen;

                                    // Handler exceptions are ignored so the download keeps going.
                                    try
                                    {
                                        // raise progress event
                                        Progress?.Invoke(this, new ProgressEventArgs(totalLen, size));
                                    }
                                    catch
                                    {
                                    }
                                }
                                while (iterationLen != 0); // continue until then of file

                                // close streams
                                respStm.Close();
                                // Flush before close so buffered bytes reach disk before the file
                                // is released.
                                destFile.Flush();
                                // Same close as in the catch below, which has to release the file
                                // before deleting it.
                                destFile.Close();
                            }
                            catch (Exception ex)
                            {
                                // something went wrong - close, delete destination file
                                destFile.Close();
                                // Deleted only after the close, so the partial file is not held
                                // open; the bare throw keeps the original stack trace.
                                targetFI.Delete();

                                // throw excepton to caller
                                throw;
                            }
                        }

                        // Close stream
                        respStm.Close();
                    }

                    // close response
                    resp.Close();
                }
            }
            catch (WebException)
            {
                // capture exceptions (including FTP Not Found)
                return false;
            }

            // success
            return true;
        }

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <param name="filename">The file or file and directory to delete.</param>
        /// <returns>Returns True/False if it succeeded.</returns>
        public bool Delete(string filename)
        {
            // build target url
            string URI = $"{Hostname}{GetFullPath(filename)}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to DELETE
            ftp.Method = WebRequestMethods.Ftp.DeleteFile;

            // capture exceptions
            try
            {
                // The reply body is discarded; success means only that the request completed
                // without throwing, and any exception at all becomes false.
                GetStringResponse(ftp);
            }
            catch
            {
                // exit on failure
                return false;
            }

            // success
            return true;
        }

        /// <summary>
        /// Asynchronously deletes the specified file.
        /// </summary>
        /// <param name="filename">The file or file and directory to delete.</param>
        /// <returns>Returns True/False if it succeeded.</returns>
        public async Task<bool> DeleteAsync(string filename)
        {
            // build target url
            string URI = $"{Hostname}{GetFullPath(filename)}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to DELETE
            ftp.Method = WebRequestMethods.Ftp.DeleteFile;

            // capture exceptions
            try
            {
                // Same as Delete: the body is ignored and every exception, whether from the
                // network or the server's reply, becomes false.
                await GetStringResponseAsync(ftp);
            }
            catch
            {
                // exit on failure
                return false;
            }

            // success
            return true;
        }

        /// <summary>
        /// Determines if a specified file exists on the remote FTP server.
        /// </summary>
        /// <param name="filename">The file to check for on the remote server.</param>
        /// <returns></returns>
        public bool FileExists(string filename)
        {
            // Existence is probed with a SIZE request through GetFileSize, so the name resolves
            // against CurrentDirectory in the same way as the other file commands.
            try
            {
                // exit if file exists
                GetFileSize(filename);
                // Reached only when the SIZE request completed without an exception.
                return true;
            }
            catch (Exception ex)
            {
                // if it's a WebException - Ftp 550 indicates file not found
                if (ex is WebException)
                {
                    // file not found - exit(false)
                    if (ex.Message.Contains("550"))
                        return false;
                    else
                        throw;
                }
                else
                {
                    // pass the exception up
                    throw;
                }
            }
        }

        /// <summary>
        /// Determines asynchronously if a specified file exists on the remote FTP server.
        /// </summary>
        /// <param name="filename">The file to check for on the remote server.</param>
        /// <returns></returns>
        public async Task<bool> FileExistsAsync(string filename)
        {
            // Async counterpart of FileExists; the verdict rests only on whether the SIZE request
            // throws and on the text of the exception message.
            try
            {
                // exit if file exists
                await GetFileSizeAsync(filename);
                // Reached only when the awaited SIZE request did not throw.
                return true;
            }
            catch (Exception ex)
            {
                // if it's a WebException - Ftp 550 indicates file not found
                if (ex is WebException)
                {
                    // file not found - exit(false)
                    if (ex.Message.Contains("550"))
                        return false;
                    else
                        throw;
                }
                else
                {
                    // pass the exception up
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the size of the file in bytes.
        /// </summary>
        /// <param name="filename">The filename to check for.</param>
        /// <returns>The size of the file in bytes.</returns>
        public long GetFileSize(string filename)
        {
            // determine target file
            string target;
            // Resolved as in GetFullPath. The request is sent by GetStringResponse, whose body is
            // discarded, and the size is then read by GetSize from ContentLength on that same
            // request object; server errors surface as WebException, which FileExists depends on.
            if (filename.Contains('/'))
                // filename includes directory - use it
                target = AdjustDir(filename);
            else
                // filename without directory
                target = $"{CurrentDirectory}{filename}";

            // build URI to target
            string URI = $"{Hostname}{target}";

            // create request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to GET SIZE
            ftp.Method = WebRequestMethods.Ftp.GetFileSize;

            // get response
            GetStringResponse(ftp);

            // return file size
            return GetSize(ftp);
        }

        /// <summary>
        /// Asynchronously gets the size of the file in bytes.
        /// </summary>
        /// <param name="filename">The filename to check for.</param>
        /// <returns>The size of the file in bytes.</returns>
        public async Task<long> GetFileSizeAsync(string filename)
        {
            // determine target file
            string target;
            // Same resolution and two-step read as GetFileSize, with both steps awaited.
            if (filename.Contains('/'))
                // filename includes directory - use it
                target = AdjustDir(filename);
            else
                // filename without directory
                target = $"{CurrentDirectory}{filename}";

            // build URI to target
            string URI = $"{Hostname}{target}";

            // create request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to GET SIZE
            ftp.Method = WebRequestMethods.Ftp.GetFileSize;

            // get response
            await GetStringResponseAsync(ftp);

            // return file size
            return await GetSizeAsync(ftp);
        }

        /// <summary>
        /// Renames the specified file.
        /// </summary>
        /// <param name="sourceFilename">The file to be renamed.</param>
        /// <param name="newName">The new name of the file.</param>
        /// <returns>Returns True/False to indicate if it succeeded.</returns>
        /// <exception cref="ApplicationException"></exception>
        public bool Rename(string sourceFilename, string newName)
        {
            // what gets sent to FTP is the full path
            // determine target file
            string sFile = GetFullPath(sourceFilename);

            // check that the file exists before trying to rename
            if (!FileExists(sFile))
                throw new FileNotFoundException($"File {sFile} not found.");

            // check target filename (allow directory change in newName)
            string sNewName = GetFullPath(newName);

            // if file has same path, reject request
            if (string.CompareOrdinal(sNewName, sFile) == 0)
                throw new ApplicationException("Source and target are the same.");

            // ensure target doesn't already exist
            if (FileExists(sNewName))
                throw new ApplicationException($"Target file {sNewName} already exists.");

            // build target url
            string URI = $"{Hostname}{sFile}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to RENAME
            ftp.Method = WebRequestMethods.Ftp.Rename;

            // set target file
            ftp.RenameTo = sNewName;

            // capture exceptions
            try
            {
                // By this point the source was resolved to a full path and confirmed to exist,
                // source and target were compared ordinally after resolution (with
                // CurrentDirectory "/pub/", "a.txt" and "/pub/a.txt" count as the same file), and
                // the target was checked to be absent; those checks throw, and only a failure of
                // the rename request itself returns false. RenameTo carries the full path, so
                // newName may move the file to another directory.
                GetStringResponse(ftp);
            }
            catch
            {
                // exit on failure
                return false;
            }

            // success
            return true;
        }

        /// <summary>
        /// Asynchronously renames the specified file.
        /// </summary>
        /// <param name="sourceFilename">The file to be renamed.</param>
        /// <param name="newName">The new name of the file.</param>
        /// <returns>Returns True/False to indicate if it succeeded.</returns>
        /// <exception cref="ApplicationException"></exception>
        public async Task<bool> RenameAsync(string sourceFilename, string newName)
        {
            // what gets sent to FTP is the full path
            // determine target file
            string sFile = GetFullPath(sourceFilename);

            // check that the file exists before trying to rename
            if (!FileExists(sFile))
                throw new FileNotFoundException($"File {sFile} not found.");

            // check target filename (allow directory change in newName)
            string sNewName = GetFullPath(newName);

            // if file has same path, reject request
            if (string.CompareOrdinal(sNewName, sFile) == 0)
                throw new ApplicationException("Source and target are the same.");

            // ensure target doesn't already exist
            if (await FileExistsAsync(sNewName))
                throw new ApplicationException($"Target file {sNewName} already exists.");

            // build target url
            string URI = $"{Hostname}{sFile}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to RENAME
            ftp.Method = WebRequestMethods.Ftp.Rename;

            // set target file
            ftp.RenameTo = sNewName;

            // capture exceptions
            try
            {
                // The source existence check above uses the blocking FileExists; only the target
                // check and this rename request are awaited.
                await GetStringResponseAsync(ftp);
            }
            catch
            {
                // exit on failure
                return false;
            }

            // success
            return true;
        }

        /// <summary>
        /// Creates the specified directory on the remote directory server.
        /// </summary>
        /// <param name="dirpath">The directory to create.</param>
        /// <returns>True/False to indicate success of the operation.</returns>
        public bool CreateDirectory(string dirpath)
        {
            // build target url
            string URI = $"{Hostname}{AdjustDir(dirpath)}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to MAKE DIRECTORY
            ftp.Method = WebRequestMethods.Ftp.MakeDirectory;

            // capture exceptions
            try
            {
                // The path always goes through AdjustDir and never uses CurrentDirectory, so
                // "logs" creates "/logs" at the root even when the working directory is "/pub/";
                // every exception becomes false.
                GetStringResponse(ftp);
            }
            catch
            {
                // exit on failure
                return false;
            }

            // success
            return true;
        }

        /// <summary>
        /// Asynchronously creates the specified directory on the remote directory server.
        /// </summary>
        /// <param name="dirpath">The directory to create.</param>
        /// <returns>True/False to indicate success of the operation.</returns>
        public async Task<bool> CreateDirectoryAsync(string dirpath)
        {
            // build target url
            string URI = $"{Hostname}{AdjustDir(dirpath)}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to MAKE DIRECTORY
            ftp.Method = WebRequestMethods.Ftp.MakeDirectory;

            // capture exceptions
            try
            {
                // Same rules as CreateDirectory: the path is resolved from the root and every
                // exception becomes false.
                await GetStringResponseAsync(ftp);
            }
            catch
            {
                // exit on failure
                return false;
            }

            // success
            return true;
        }

        /// <summary>
        /// Deletes the specified directory on the remote directory server.
        /// </summary>
        /// <param name="dirpath">The directory to delete.</param>
        /// <returns>True/False to indicate success of the operation.</returns>
        public bool DeleteDirectory(string dirpath)
        {
            // build target url
            string URI = $"{Hostname}{AdjustDir(dirpath)}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to DELETE
            ftp.Method = WebRequestMethods.Ftp.RemoveDirectory;

            // capture exceptions
            try
            {
                // Resolved from the root as in CreateDirectory; the server decides whether the
                // directory can be removed, and any refusal or error becomes false.
                GetStringResponse(ftp);
            }
            catch
            {
                // exit on failure
                return false;
            }

            // success
            return true;
        }

        /// <summary>
        /// Asynchronously deletes the specified directory on the remote directory server.
        /// </summary>
        /// <param name="dirpath">The directory to delete.</param>
        /// <returns>True/False to indicate success of the operation.</returns>
        public async Task<bool> DeleteDirectoryAsync(string dirpath)
        {
            // build target url
            string URI = $"{Hostname}{AdjustDir(dirpath)}";

            // create ftp request
            FtpWebRequest ftp = GetRequest(URI);

            // Set request to DELETE
            ftp.Method = WebRequestMethods.Ftp.RemoveDirectory;

            // capture exceptions
            try
            {
                // Same as DeleteDirectory, with the request awaited.
                await GetStringResponseAsync(ftp);
            }
            catch
            {
                // exit on failure
                return false;
            }

            // success
            return true;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Gets a new ftp request object for a given URI
        /// </summary>
        /// <param name="URI"></param>
        /// <returns></returns>
        FtpWebRequest GetRequest(string URI)
        {
            // create request
            FtpWebRequest result = (FtpWebRequest)WebRequest.Create(URI);

            // set credentials
            result.Credentials = GetCredentials();

            // do not maintain connection
            result.KeepAlive = false;

            // KeepAlive false closes the control connection once each request finishes, so every
            // request logs in again; methods such as Rename, which send several requests, open
            // several connections.
            return result;
        }

        /// <summary>
        /// Gets the network credential from the username/password.
        /// </summary>
        /// <returns></returns>
        ICredentials GetCredentials()
        {
            // Built fresh for every request from the current property values, so changing Username
            // or Password affects the next call straight away.
            return new NetworkCredential(Username, Password);
        }

        /// <summary>
        /// Gets the full path + filename.
        /// </summary>
        /// <param name="file">The filename.</param>
        /// <returns></returns>
        string GetFullPath(string file)
        {
            // Upload, Download and GetFileSize apply the same rule inline instead of calling this
            // method.
            string path;

            // file contain no '/' so append from
            // current directory.
            if (file.Contains('/'))
                path = AdjustDir(file);
            else
                path = $"{CurrentDirectory}{file}";

            // The result always starts with '/'; a name without one gets CurrentDirectory in
            // front, for example "a.txt" becomes "/pub/a.txt" when the working directory is
            // "/pub/".
            return path;
        }

        /// <summary>
        /// Adjusts a file or directory path to make sure it starts with '/'.
        /// </summary>
        /// <param name="path">The path to adjust.</param>
        /// <returns></returns>
        static string AdjustDir(string path)
        {
            // Adds only a leading slash and does no other normalisation: "pub/a.txt" becomes
            // "/pub/a.txt", "/pub" is unchanged, "" becomes "/", and "a//b" becomes "/a//b".
            return $"{(path.StartsWith("/") ? "" : "/")}{path}";
        }

        /// <summary>
        /// Gets the directory corresponding to the open request.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        string GetDirectory(string directory = "")
        {
            // The default empty argument lists the working directory; a non-empty argument must
            // already be absolute, and relative names throw instead of being resolved against
            // CurrentDirectory.
            string URI;
            if (directory.IsNullOrEmpty())
            {
                // build request for current directory
                URI = $"{Hostname}{CurrentDirectory}";
                // Recorded with a trailing slash, because the CurrentDirectory getter adds one.
                m_lastDirectory = CurrentDirectory;
            }
            else
            {
                // ensure directory begins with "/"
                if (!directory.StartsWith("/"))
                    throw new ApplicationException("Directory should start with /.");

                // build request for specific directory
                URI = $"{Hostname}{directory}";
                // Stored exactly as passed, with no trailing slash added, so "/pub" and "/pub/"
                // reach DirectoryCollection differently.
                m_lastDirectory = directory;
            }

            return URI;
        }

        /// <summary>
        /// Gets the response as  a string.
        /// </summary>
        /// <param name="ftp"></param>
        /// <returns></returns>
        static string GetStringResponse(FtpWebRequest ftp)
        {
            // Get the result, streaming to a string
            string result = "";
            // GetResponse sends the command and throws WebException when the server replies with
            // an error status, so callers that catch exceptions learn of failures here.
            using (FtpWebResponse response = (FtpWebResponse)ftp.GetResponse())
            {
                using (Stream datastream = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(datastream))
                    {
                        // The whole body is read into memory in one call, so a very large listing
                        // is held as a single string.
                        result = sr.ReadToEnd();
                        sr.Close();
                    }

                    datastream.Close();
                }

                // The using would also close the response; closing explicitly inside it does no
                // harm.
                response.Close();
            }

            return result;
        }

        /// <summary>
        /// Asynchronously gets the response as  a string.
        /// </summary>
        /// <param name="ftp"></param>
        /// <returns></returns>
        static async Task<string> GetStringResponseAsync(FtpWebRequest ftp)
        {
            // Get the result, streaming to a string
            string result = "";
            // Async counterpart of GetStringResponse; an error reply surfaces as WebException from
            // the awaited call.
            using (FtpWebResponse response = (FtpWebResponse)await ftp.GetResponseAsync())
            {
                using (Stream datastream = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(datastream))
                    {
                        // Reads the whole body into memory, as the synchronous version does.
                        result = await sr.ReadToEndAsync();
                        sr.Close();
                    }

                    datastream.Close();
                }

                response.Close();
            }

            return result;
        }

        /// <summary>
        /// Gets the size of a file.
        /// </summary>
        /// <param name="ftp">The FTP file to check.</param>
        /// <returns></returns>
        static long GetSize(FtpWebRequest ftp)
        {
            long result;
            // For a SIZE request, ContentLength on the response carries the file size reported by
            // the server.
            using (FtpWebResponse response = (FtpWebResponse)ftp.GetResponse())
            {
                // Read before the response is closed so the value is captured while the response
                // object is still open.
                result = response.ContentLength;

                response.Close();
            }

            return result;
        }

        /// <summary>
        /// Gets the size of a file asynchronously.
        /// </summary>
        /// <param name="ftp">The FTP file to check.</param>
        /// <returns></returns>
        static async Task<long> GetSizeAsync(FtpWebRequest ftp)
        {
            long result;
            // Async counterpart of GetSize; the size is again taken from ContentLength.
            using (FtpWebResponse response = (FtpWebResponse)await ftp.GetResponseAsync())
            {
                result = response.ContentLength;

                response.Close();
            }

            return result;
        }

        #endregion

        #region Public Properties

        /// <summary>Gets or sets the hostname.</summary>
        /// <value>The hostname.</value>
        public string Hostname
        {
            get
            {
                // check if hostname begins with 'ftp://'
                // return as-is if it does, otherwise make
                // it so.
                return m_hostname.StartsWith("ftp://") ? m_hostname : $"ftp://{m_hostname}";
            }
            set
            {
                // Stored raw; the scheme is added only when the value is read.
                m_hostname = value;
            }
        } string m_hostname;

        /// <summary>
        /// Gets or sets the username.
        /// Defaults to 'anonymous' if username has no value.
        /// </summary>
        /// <value>The username.</value>
        public string Username
        {
            get
            {
                // An empty username sends "anonymous" instead.
                return m_username.IsNullOrEmpty() ? "anonymous" : m_username;
            }
            set
            {
                m_username = value;
            }
        } string m_username;

        /// <summary>Gets or sets the password.</summary>
        /// <value>The password.</value>
        public string Password
        {
            get
            {
                // Returned without a default, so whatever was stored, null included, goes into the
                // NetworkCredential.
                return m_password;
            }
            set
            {
                m_password = value;
            }
        } string m_password;

        /// <summary>
        /// Gets or sets the current directory
        /// </summary>
        /// <value>The current directory.</value>
        public string CurrentDirectory
        {
            // Always ends in one slash so file names can be appended directly: "/pub" reads as
            // "/pub/", and "/pub/" is returned unchanged.
            get =>
                $"{m_currentDirectory}{(m_currentDirectory.EndsWith("/") ? "" : "/")}";
            // Only a leading slash is required and the trailing slash is optional; a relative
            // value throws ApplicationException and keeps the previous directory. The server is
            // not asked whether the directory exists.
            set
            {
                // ensure directory is formatted properly with leading /
                if (!value.StartsWith("/"))
                    throw new ApplicationException("Directory should start with /.");
                else
                    m_currentDirectory = value;
            }
        } string m_currentDirectory;

        #endregion
    }
}
