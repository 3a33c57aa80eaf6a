/*
 * Runs FtpClient against a local FTP server with a writable /pub folder. It uploads, lists names
 * and details, checks size and existence, downloads with progress events and overwrite, then
 * renames and deletes. The first test does all this with blocking calls and the second with their
 * async twins. Local files are staged in the folder named by DALSATIX_TEST_RUN, and failures show
 * up as false returns, not exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DALSATIX.Net.Ftp;
using Xunit;

namespace DALSATIX.Tests
{
    /// <summary>
    /// Against the vsftpd that run.sh starts on 127.0.0.1:2121, anonymous, writable /pub.
    /// </summary>
    public class FtpClientTests
    {
        /// <summary>
        /// Read once for the class; an unset variable leaves it null, and Path.Combine then throws
        /// in LocalFile.
        /// </summary>
        static readonly string s_run = Environment.GetEnvironmentVariable("DALSATIX_TEST_RUN");

        static string LocalFile(string name, string text)
        {
            string path = Path.Combine(s_run, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void UploadListDownloadRenameDelete()
        {
            // Relative names below resolve against CurrentDirectory, and the host string carries
            // the port after a colon.
            var ftp = new FtpClient("127.0.0.1:2121") { CurrentDirectory = "/pub" };
            Assert.True(ftp.Upload(LocalFile("up.txt", "hello ftp\n"), "a.txt"));
            Assert.True(ftp.CreateDirectory("/pub/sub"));

            Assert.Contains("a.txt", ftp.ListDirectory());
            var detail = ftp.ListDirectoryDetail();
            var file = detail.Single(f => f.Filename == "a.txt");
            // 10 is the byte length of "hello ftp\n", so the text upload arrives byte for byte.
            Assert.Equal(10, file.Size);
            Assert.False(file.IsDirectory);
            Assert.True(detail.Single(f => f.Filename == "sub").IsDirectory);

            Assert.Equal(10, ftp.GetFileSize("a.txt"));
            Assert.True(ftp.FileExists("a.txt"));
            Assert.False(ftp.FileExists("missing.txt"));

            string local = Path.Combine(s_run, "down.txt");
            // The handler keeps only the latest event, so the asserts check the final progress
            // report of the download.
            ProgressEventArgs last = null;
            ftp.Progress += (sender, e) => last = e;
            Assert.True(ftp.Download(file, local));
            Assert.Equal("hello ftp\n", File.ReadAllText(local));
            Assert.Equal(10, last.Total);
            Assert.Equal(last.Total, last.Completed);
            File.WriteAllText(local, "a longer local file\n");
            // The third argument allows overwriting; the longer local file is replaced entirely,
            // with no leftover tail, as the reread shows.
            Assert.True(ftp.Download(file, local, true));
            Assert.Equal("hello ftp\n", File.ReadAllText(local));

            // no such folder on the server
            Assert.False(ftp.Upload(LocalFile("up.txt", "hello ftp\n"), "/pub/missing/a.txt"));

            Assert.True(ftp.Rename("a.txt", "b.txt"));
            Assert.False(ftp.FileExists("a.txt"));
            Assert.True(ftp.Delete("b.txt"));
            Assert.False(ftp.FileExists("b.txt"));
            Assert.True(ftp.DeleteDirectory("/pub/sub"));
            Assert.DoesNotContain(ftp.ListDirectoryDetail(), f => f.Filename == "sub");
        }

        [Fact]
        public async Task AsyncTwins()
        {
            // Credentials are given here as anonymous with an empty password, and no
            // CurrentDirectory is set, so every path below is absolute.
            var ftp = new FtpClient("127.0.0.1:2121", "anonymous", "");
            Assert.True(ftp.Upload(LocalFile("up-async.txt", "async\n"), "/pub/c.txt"));
            Assert.True(await ftp.CreateDirectoryAsync("/pub/asub"));

            // Listing a named folder returns names prefixed by the folder without a leading slash,
            // such as pub/c.txt.
            Assert.Contains("pub/c.txt", await ftp.ListDirectoryAsync("/pub"));
            var detail = await ftp.ListDirectoryDetailAsync("/pub");
            var file = detail.Single(f => f.Filename == "c.txt");
            // FullName joins the listed folder and the file name with a slash.
            Assert.Equal("/pub/c.txt", file.FullName);
            Assert.True(detail.Single(f => f.Filename == "asub").IsDirectory);
            Assert.Equal(6, await ftp.GetFileSizeAsync("/pub/c.txt"));
            Assert.False(await ftp.FileExistsAsync("/pub/missing.txt"));

            string local = Path.Combine(s_run, "down-async.txt");
            long total = 0;
            // Only Total is kept; 6 is the length of "async\n".
            ftp.Progress += (sender, e) => total = e.Total;
            Assert.True(await ftp.DownloadAsync(file, local));
            Assert.Equal("async\n", File.ReadAllText(local));
            Assert.Equal(6, total);
            File.WriteAllText(local, "a longer local file\n");
            Assert.True(await ftp.DownloadAsync(file, local, true));
            Assert.Equal("async\n", File.ReadAllText(local));

            Assert.True(await ftp.RenameAsync("/pub/c.txt", "/pub/d.txt"));
            Assert.True(await ftp.FileExistsAsync("/pub/d.txt"));
            Assert.True(await ftp.DeleteAsync("/pub/d.txt"));
            Assert.False(await ftp.FileExistsAsync("/pub/d.txt"));
            Assert.True(await ftp.DeleteDirectoryAsync("/pub/asub"));
        }
    }
}
