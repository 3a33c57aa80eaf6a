/*
 * Pins the Ini class: case-insensitive parsing of sections and keys, typed reads with defaults,
 * and deletes of whole sections or single keys. Writes edit the stored text in place, so ToString
 * gives the edited file and a fresh parse of it agrees. Expected ToString results are spelled out
 * in full, so the line endings and blank lines the class inserts are part of what is tested.
 */
using System;
using DALSATIX.Data;
using Xunit;

namespace DALSATIX.Tests
{
    public class IniTests
    {
        /// <summary>
        /// Covers both comment markers, ';' and ''', an inline comment after a value, spaces around
        /// '=', and a quoted value that contains a space.
        /// </summary>
        const string Text = "; settings\r\n[Main]\r\nName = Bob ; the user\r\nCount=5\r\nFlag=yes\r\nRate=2.5\r\nId=\"a b\"\r\n' old\r\n[Other]\r\nk=1";

        [Fact]
        public void ParseAndReadTypedValues()
        {
            var ini = new Ini(Text);
            // Section names are returned lower-cased and in file order.
            Assert.Equal(new[] { "main", "other" }, ini.Sections);
            Assert.True(ini.SectionExists("MAIN"));
            Assert.True(ini.KeyExists("main", "COUNT"));
            Assert.False(ini.KeyExists("main", "missing"));
            Assert.False(ini.KeyExists("none", "k"));
            Assert.Equal("Bob", ini.Read("main", "name"));
            Assert.Equal("a b", ini.Read("main", "id"));
            // A missing key gives null from the plain read, or the default when one is passed.
            Assert.Null(ini.Read("main", "missing"));
            Assert.Equal("dflt", ini.Read("main", "missing", "dflt"));
            Assert.Equal(5, ini.Read("Main", "Count", (int?)0));
            Assert.Equal(7, ini.Read("main", "missing", (int?)7));
            Assert.Equal(5L, ini.Read("main", "count", (long?)null));
            Assert.Equal((short)5, ini.Read("main", "count", (short?)null));
            Assert.Equal(2.5, ini.Read("main", "rate", (double?)null));
            Assert.Equal(2.5f, ini.Read("main", "rate", (float?)null));
            Assert.True(ini.Read("main", "flag", (bool?)false));
            // "Bob" is not a boolean, so the typed read yields null.
            Assert.Null(ini.Read("main", "name", (bool?)null));
            Assert.Null(ini.Read("main", "missing", (Guid?)null));

            // a line with no '=' is skipped; a quoted list keeps its items, spaces or not
            ini = new Ini("[a]\r\nno equals\r\nlist = \"x\" , \"y\"\r\nk=1");
            Assert.Equal("1", ini.Read("a", "k"));
            // Spaces between quoted items are removed, and the quotes themselves are kept.
            Assert.Equal("\"x\",\"y\"", ini.Read("a", "list"));
        }

        [Fact]
        public void WriteKeepsTheTextInStep()
        {
            var ini = new Ini(Text);
            // Replacing a key rewrites its line in place and keeps the key's original case, Count.
            ini.Write("main", "count", (int?)6);
            ini.Write("main", "added", "x");
            ini.Write("other", "flag", (bool?)true);
            ini.Write("New", "key", "v");
            // A new key goes at the end of its section, followed by a blank line before the next
            // header. A new section is appended with blank lines before and after its header.
            // Booleans are written as True.
            Assert.Equal("; settings\r\n[Main]\r\nName = Bob ; the user\r\nCount=6\r\nFlag=yes\r\nRate=2.5\r\nId=\"a b\"\r\n' old\r\nadded=x\r\n\r\n[Other]\r\nk=1\r\nflag=True\r\n\r\n\r\n[New]\r\n\r\nkey=v", ini.ToString());

            var reread = new Ini(ini.ToString());
            Assert.Equal(6, reread.Read("main", "count", (int?)0));
            Assert.Equal("x", reread.Read("main", "added"));
            Assert.True(reread.Read("other", "flag", (bool?)false));
            Assert.Equal("v", reread.Read("new", "key"));
            // Reads on the edited object agree with a fresh parse of its text.
            Assert.Equal("v", ini.Read("new", "key"));

            var empty = new Ini();
            empty.Write("s", "k", "1");
            Assert.Equal("[s]\r\n\r\nk=1", empty.ToString());

            // a key written with spaces around '=' is replaced, not added again
            ini = new Ini(Text);
            ini.Write("MAIN", "NAME", "Al");
            Assert.Equal("Al", ini.Read("main", "name"));
            // The key keeps its space before '=', but the new value is joined with no space after
            // it.
            Assert.Contains("\r\nName =Al\r\nCount=5", ini.ToString());

            // a file with LF line endings keeps them
            ini = new Ini("[a]\nk=1\n[b]\nj=2");
            ini.Write("a", "k", "3");
            ini.Write("a", "m", "4");
            // Line endings follow the input: with LF in, added lines use LF too.
            Assert.Equal("[a]\nk=3\nm=4\n\n[b]\nj=2", ini.ToString());
        }

        [Fact]
        public void DeleteRemovesOnlyTheSectionOrKey()
        {
            var ini = new Ini("[a]\r\nk=1\r\n[b]\r\nj=2");
            ini.Delete("b");
            // Deleting the last section also removes the line break before its header.
            Assert.Equal("[a]\r\nk=1", ini.ToString());
            Assert.False(ini.SectionExists("b"));

            ini = new Ini("[a]\r\nk=1\r\n[b]\r\nj=2");
            ini.Delete("a");
            // Deleting the first section leaves the break that came before the next header, so the
            // text starts with CRLF.
            Assert.Equal("\r\n[b]\r\nj=2", ini.ToString());

            ini = new Ini("[a]\r\nk=1\r\n[b]\r\nm=3\r\n[c]\r\nz=9");
            ini.Delete("b");
            Assert.Equal("[a]\r\nk=1\r\n[c]\r\nz=9", ini.ToString());

            ini = new Ini("[a]\r\nk=1\r\n[b]\r\nj=2\r\nm=3");
            ini.Delete("b", "j");
            Assert.Equal("[a]\r\nk=1\r\n[b]\r\nm=3", ini.ToString());
            Assert.Null(ini.Read("b", "j"));
            Assert.Equal("3", ini.Read("b", "m"));
            ini.Delete("a", "k");
            // Deleting a section's only key keeps the section header.
            Assert.Equal("[a]\r\n[b]\r\nm=3", ini.ToString());

            ini = new Ini("[a]\nk=1\nn=2\n[b]\nj=2");
            ini.Delete("a", "k");
            ini.Delete("b");
            // In an LF file, a key delete followed by a section delete leaves only the surviving
            // key under [a].
            Assert.Equal("[a]\nn=2", ini.ToString());
        }
    }
}
