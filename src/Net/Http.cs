/*
 * Fetches HTTP(S) resources through HttpWebRequest and returns them as a file on disk, a byte
 * array, a string or a parsed XDocument. Every public method first sets the static
 * ServicePointManager options, which are shared by any other code in the process. The file and
 * byte methods share ReadBody, which handles bodies with or without a declared Content-Length. The
 * text methods decode through StreamReader, and only GetTextFromUrlAsync retries, building a new
 * request on each pass.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.VisualBasic.CompilerServices;
namespace DALSATIX.Net
{
    public sealed class Http
    {
        /// <summary>
        /// The private constructor leaves only the static members usable; no instance can be
        /// created from outside.
        /// </summary>
        private Http()
        {
        }

        public static void CreateFileFromURL(string url, string path)
        {
            // These settings are process-wide. Setting SecurityProtocol to Tls12 alone replaces
            // any other protocols enabled earlier, for every later connection, not just this
            // request.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // GetDirectoryName drops the file name, so the folder exists before the write.
            // CreateDirectory builds every missing level of the chain.
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            // A non-success status makes GetResponse throw WebException, so nothing is written for
            // it. The nested usings dispose the response, stream and reader even when reading
            // throws.
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(url)).GetResponse())
            {
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                {
                    using (BinaryReader binaryReader = new BinaryReader(responseStream))
                    {
                        // ContentLength is -1 when the server declares no length; ReadBody takes
                        // both cases.
                        long contentLength = httpWebResponse.ContentLength;
                        // WriteAllBytes overwrites any existing file.
                        File.WriteAllBytes(path, ReadBody(binaryReader, contentLength));
                    }
                }
            }
        }

        public async static Task CreateFileFromUrlAsync(string url, string path)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            using (HttpWebResponse httpWebResponse = (HttpWebResponse)(await ((HttpWebRequest)WebRequest.Create(url)).GetResponseAsync()))
            {
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                {
                    using (BinaryReader binaryReader = new BinaryReader(responseStream))
                    {
                        long contentLength = httpWebResponse.ContentLength;
                        // The body is read before the file is made, so a failed read leaves no file.
                        byte[] body = ReadBody(binaryReader, contentLength);
                        // Unlike CreateFileFromURL, this version refuses to overwrite:
                        // FileMode.CreateNew throws IOException if path already exists, after the
                        // body has been downloaded.
                        using (FileStream fileStream = File.Open(path, FileMode.CreateNew))
                        {
                            // AsMemory wraps the whole array without copying it, so the entire
                            // body goes out in one awaited write.
                            await fileStream.WriteAsync(body.AsMemory());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw body bytes whatever the content type; nothing here checks that they form
        /// an image.
        /// </summary>
        public static byte[] GetImageFromUrl(string url)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)((HttpWebRequest)WebRequest.Create(url)).GetResponse())
            {
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                {
                    using (BinaryReader binaryReader = new BinaryReader(responseStream))
                    {
                        long contentLength = httpWebResponse.ContentLength;
                        return ReadBody(binaryReader, contentLength);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the declared ContentLength bytes, or the whole body when the server sends no
        /// length (-1, as in a chunked reply). ReadBytes stops early at end of stream, so a short
        /// body yields fewer bytes instead of an error; the checked cast throws OverflowException
        /// for bodies above int.MaxValue bytes.
        /// </summary>
        private static byte[] ReadBody(BinaryReader binaryReader, long contentLength)
        {
            // A declared length of 0 gives an empty array. A declared length of 1,024 asks
            // ReadBytes for 1,024 bytes and may get fewer if the stream ends first.
            if (contentLength >= 0)
            {
                return binaryReader.ReadBytes(checked((int)contentLength));
            }

            using (MemoryStream body = new MemoryStream())
            {
                binaryReader.BaseStream.CopyTo(body);
                return body.ToArray();
            }
        }

        /// <summary>
        /// StreamReader's default decoding is UTF-8, with a byte order mark able to switch it; the
        /// response's charset header is not consulted.
        /// </summary>
        public static string GetTextFromUrl(string url)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest httpWr = (HttpWebRequest)WebRequest.Create(url);
            // Sends a fixed browser-style User-Agent header in place of the default, which is
            // none.
            httpWr.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; Trident/6.0)";
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWr.GetResponse())
            {
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(responseStream))
                    {
                        return streamReader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the body is not well-formed XML, but only with no
        /// debugger attached. Network and HTTP status errors still throw from GetResponse.
        /// </summary>
        public static XDocument GetXDocumentFromUrl(string url)
        {
            // Exception-filter helper: it records the exception in the Visual Basic runtime error
            // state and always returns true, so it acts only through that side effect.
            static bool SetProjectError(Exception exception)
            {
                ProjectData.SetProjectError(exception);
                return true;
            }

            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest httpWr = (HttpWebRequest)WebRequest.Create(url);
            // This Headers.Add overload takes one "name: value" string and splits it at the colon
            // into an Accept header.
            httpWr.Headers.Add("Accept: text/xml");
            httpWr.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; Trident/6.0)";
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWr.GetResponse())
            {
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(responseStream))
                    {
                        string text = streamReader.ReadToEnd();
                        if (text != null)
                        {
                            // The filter runs before any unwinding. With a debugger attached it
                            // evaluates false, so the parse exception escapes to the caller with
                            // its error state still recorded. Otherwise the handler clears that
                            // state and yields null.
                            try
                            {
                                return XDocument.Parse(text);
                            }
                            catch (Exception ex) when (SetProjectError(ex) && !Debugger.IsAttached)
                            {
                                ProjectData.ClearProjectError();
                                return null;
                            }
                        }

                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Retries a fixed set of transient failures, recognised by their English message text:
        /// timeout, unresolved host name and 503 Server Unavailable. Any other failure is rethrown
        /// at once.
        /// </summary>
        public async static Task<string> GetTextFromUrlAsync(string url)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Counts retries already made. Because the test is retries < 13, there are at most 13
            // retries, 14 attempts in all, each retry preceded by a 250 ms pause.
            int retries = 0;
            HttpWebRequest httpWr;

            checked
            {
                while (true)
                {
                    // A new request is built on each pass, since an HttpWebRequest that has been
                    // sent or aborted cannot be sent again.
                    httpWr = (HttpWebRequest)WebRequest.Create(url);
                    httpWr.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; Trident/6.0)";
                    httpWr.Timeout = 5000;
                    try
                    {
                        using (HttpWebResponse httpWebResponse = (HttpWebResponse)(await httpWr.GetResponseAsync()))
                        {
                            using (Stream responseStream = httpWebResponse.GetResponseStream())
                            {
                                using (StreamReader streamReader = new StreamReader(responseStream))
                                {
                                    return await streamReader.ReadToEndAsync();
                                }
                            }
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        // WebException derives from InvalidOperationException, so this catch sees
                        // both kinds. The error is recorded and the request aborted before
                        // deciding whether to retry.
                        ProjectData.SetProjectError(ex);
                        httpWr.Abort();
                        // This message means another response call on the same request is still
                        // running. The method gives up with null rather than retrying.
                        if (ex.ToString().Contains("Cannot re-call BeginGetRequestStream/BeginGetResponse while a previous call is still in progress."))
                        {
                            ProjectData.ClearProjectError();
                            return null;
                        }

                        // Only a WebException whose text names one of the three transient failures
                        // is retried. Example: the fourteenth consecutive timeout finds retries at
                        // 13, fails the test and is rethrown.
                        if (ex is WebException && retries < 13 && (ex.ToString().Contains("The operation has timed out.") || ex.ToString().Contains("The remote name could not be resolved:") || ex.ToString().Contains("The remote server returned an error: (503) Server Unavailable.")))
                        {
                            retries++;
                            ProjectData.ClearProjectError();
                        }
                        else
                        {
                            // A bare throw keeps the original stack trace; the error state
                            // recorded above is left set on this path.
                            throw;
                        }
                    }

                    // Reached only after a retry decision, since a successful pass returns from
                    // inside the try.
                    await Task.Delay(250);
                }
            }
        }
    }
}
