/*
 * Feeds raw directory listings to DirectoryCollection, one in Unix ls form and one in MS-DOS form.
 * For each entry it checks the parsed name, full path, size, directory flag and timestamp. Lines
 * in both listings are separated by a bare CR.
 */
using System;
using DALSATIX.Net.Ftp;
using Xunit;

namespace DALSATIX.Tests
{
    public class FtpListingTests
    {
        [Fact]
        public void ReadsUnixListing()
        {
            // The "total" line and the empty lines are skipped, and a name containing a space is
            // kept whole.
            var listing = "total 12\r-rw-r--r--    1 0        0              10 Dec 15 04:31 a.txt\r"
                + "drwxr-xr-x    2 ftp      ftp          4096 Jan  2  2025 my dir\r\r";
            var entries = new DirectoryCollection(listing, "/pub");

            Assert.Equal(2, entries.Count);
            Assert.Equal("a.txt", entries[0].Filename);
            Assert.Equal("/pub/a.txt", entries[0].FullName);
            Assert.Equal(10, entries[0].Size);
            Assert.False(entries[0].IsDirectory);
            // A Unix entry that shows a time but no year is dated in the current year; one that
            // shows a year has no time of day.
            Assert.Equal(new DateTime(DateTime.Now.Year, 12, 15, 4, 31, 0), entries[0].FileDateTime);
            Assert.Equal("/pub/my dir", entries[1].FullName);
            Assert.True(entries[1].IsDirectory);
            Assert.Equal(new DateTime(2025, 1, 2), entries[1].FileDateTime);
        }

        [Fact]
        public void ReadsMsDosListing()
        {
            var listing = "12-15-26  04:31AM       <DIR>          sub\r12-15-26  04:31PM                   10 a b.txt";
            // The folder's trailing slash is not doubled in FullName.
            var entries = new DirectoryCollection(listing, "/pub/");

            Assert.Equal(2, entries.Count);
            Assert.Equal("/pub/sub", entries[0].FullName);
            Assert.True(entries[0].IsDirectory);
            // Year 26 is read as 2026, and the PM suffix turns 04:31 into 16:31 for the second
            // entry.
            Assert.Equal(new DateTime(2026, 12, 15, 4, 31, 0), entries[0].FileDateTime);
            Assert.Equal("/pub/a b.txt", entries[1].FullName);
            Assert.Equal(10, entries[1].Size);
            Assert.False(entries[1].IsDirectory);
            Assert.Equal(new DateTime(2026, 12, 15, 16, 31, 0), entries[1].FileDateTime);
        }
    }
}
