/*
 * Fetches text, image bytes, XML and whole files over HTTP from a local test server and compares
 * each result with the same file on disk. It covers replies that carry a Content-Length and a
 * streamed cgi-bin reply that doesn't, in both blocking and async forms.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DALSATIX.Net;
using Xunit;

namespace DALSATIX.Tests
{
    /// <summary>
    /// Against the http.server that run.sh starts on 127.0.0.1:8089, serving tests/data.
    /// </summary>
    public class HttpTests
    {
        const string Url = "http://127.0.0.1:8089/";
        /// <summary>
        /// Climbs three folders up from the build output to the test project, so this path follows
        /// the build output layout.
        /// </summary>
        static readonly string s_data = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "data");

        [Fact]
        public async Task GetsTextImageAndXml()
        {
            Assert.Equal("Hello from the test server.\n", Http.GetTextFromUrl(Url + "page.txt"));
            Assert.Equal("Hello from the test server.\n", await Http.GetTextFromUrlAsync(Url + "page.txt"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(s_data, "pixel.gif")), Http.GetImageFromUrl(Url + "pixel.gif"));
            // The reply is parsed into an XDocument, and the name attribute of the root's first
            // show element is read.
            Assert.Equal("News", Http.GetXDocumentFromUrl(Url + "shows.xml").Root.Element("show").Attribute("name").Value);
            // Content that isn't XML gives null rather than an exception.
            Assert.Null(Http.GetXDocumentFromUrl(Url + "page.txt"));

            // a reply with no Content-Length is read to its end
            Assert.Equal(File.ReadAllBytes(Path.Combine(s_data, "pixel.gif")), Http.GetImageFromUrl(Url + "cgi-bin/pixel"));
        }

        [Fact]
        public async Task CreatesFilesFromUrls()
        {
            string folder = Path.Combine(Environment.GetEnvironmentVariable("DALSATIX_TEST_RUN"), "http");

            Http.CreateFileFromURL(Url + "pixel.gif", Path.Combine(folder, "sync", "pixel.gif"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(s_data, "pixel.gif")), File.ReadAllBytes(Path.Combine(folder, "sync", "pixel.gif")));

            await Http.CreateFileFromUrlAsync(Url + "shows.xml", Path.Combine(folder, "async", "shows.xml"));
            Assert.Equal(File.ReadAllText(Path.Combine(s_data, "shows.xml")), File.ReadAllText(Path.Combine(folder, "async", "shows.xml")));

            // replies with no Content-Length
            Http.CreateFileFromURL(Url + "cgi-bin/pixel", Path.Combine(folder, "sync", "streamed.gif"));
            // Both the blocking and the async writers must save the whole streamed body; each copy
            // is compared byte for byte with the source below.
            await Http.CreateFileFromUrlAsync(Url + "cgi-bin/pixel", Path.Combine(folder, "async", "streamed.gif"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(s_data, "pixel.gif")), File.ReadAllBytes(Path.Combine(folder, "sync", "streamed.gif")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(s_data, "pixel.gif")), File.ReadAllBytes(Path.Combine(folder, "async", "streamed.gif")));
        }
    }
}
