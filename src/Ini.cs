/*
 * Keeps an INI document in two forms that must stay in step: the raw text, with its original
 * casing, spacing and comments, and a dictionary of sections to keys to values with lower-cased
 * names. The text constructor fills the dictionary once through Parse. After that the Read
 * overloads look only at the dictionary. Write and Delete edit the raw text by searching a
 * lower-cased copy of it, then apply the same change to the dictionary. NewLine picks the line
 * ending those searches and edits use, and ToString hands back the edited text.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace DALSATIX
{
    namespace Data
    {
        /// <summary>
        /// Section and key names are compared case-insensitively everywhere, by lower-casing both
        /// the stored and the requested names.
        /// </summary>
        public sealed class Ini // | INI file class. Supports project specific parsing and comments.
        {
            #region < Fields >

            /// <summary>
            /// Raw INI text. Write and Delete splice into it at indexes found in a lower-cased
            /// copy, which relies on lower-casing keeping every character at the same position.
            /// </summary>
            private string m_ini;
            /// <summary>
            /// Section name to key to value, with both names lower-cased and values kept in their
            /// own case; only Parse, Write and Delete change it.
            /// </summary>
            private readonly Dictionary<string, Dictionary<string, string>> m_sections;

            #endregion

            #region < Constructors >

            public Ini() // | Construct empty file.
            {
                // With empty text, the first Write appends its section with no leading blank
                // lines, because the text is blank.
                m_ini = "";
                m_sections = new Dictionary<string, Dictionary<string, string>>();
            }

            public Ini(string text) // | Construct using existing file.
            {
                m_sections = new Dictionary<string, Dictionary<string, string>>();
                // The text must be stored before Parse runs, since Parse reads only m_ini.
                m_ini = text;
                Parse();
            }

            #endregion

            #region < Methods >

            public override string ToString() // | Return ini contents.
            {
                return m_ini;
            }

            public List<string> Sections // | Returns list of ini sections.
            {
                get
                {
                    // Builds a new list of the lower-cased section names on each call, so changing
                    // the list does not change the document.
                    return m_sections.Keys.ToList();
                }
            }

            public bool SectionExists(string section) // | Returns true if the section exists.
            {
                // Lower-cased so that a lookup of "Main" finds a section written as [MAIN].
                string _section = section?.ToLower();
                return m_sections.ContainsKey(_section);
            }

            public bool KeyExists(string section, string key) // | Returns true if the section and key both exist.
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                // A missing section gives false without looking at the key.
                if (m_sections.ContainsKey(_section))
                {
                    return m_sections[_section].ContainsKey(_key);
                }
                else
                {
                    return false;
                }
            }

            #endregion

            #region < Support Methods >

            private void Parse() // | Parse m_ini string to populate m_sections Dictionary.
            {
                if (!string.IsNullOrEmpty(m_ini))
                {
                    // Splits on '\r' and on '\n' separately, so a CRLF ending leaves an empty
                    // entry between lines, which the empty-line check below skips.
                    string[] lines = m_ini.Split("\r\n".ToCharArray());
                    // Stays null until the first heading; key lines seen before any heading are
                    // dropped by the section check further down.
                    string section = null;
                    foreach (string _line in lines)
                    {
                        var line = _line.Trim();
                        // check for empty line 
                        if (!string.IsNullOrEmpty(line))
                        {
                            // check for comment lines
                            if (!line.StartsWith(";") && !line.StartsWith("'"))
                            {
                                // check for new section heading
                                if (line.StartsWith("["))
                                {
                                    // Takes the text between the opening bracket and the first
                                    // ']', trimmed and lower-cased: in "[Main]" the ']' is at 5,
                                    // so Substring(1, 4) gives "Main", stored as "main".
                                    section = line.Substring(1, (line.IndexOf("]") - 1)).Trim()?.ToLower();
                                    // TryAdd keeps the existing dictionary when a heading repeats,
                                    // so keys under a second heading merge into the first, and the
                                    // earlier value wins on a clash.
                                    m_sections.TryAdd(section, new Dictionary<string, string>());
                                }
                                else // keyword = value
                                {
                                    // check for value comment(s)
                                    int eoLine = line.Length - 1;
                                    // eoLine is the index of the last character of the value; a
                                    // ';' or an apostrophe anywhere on the line ends the value
                                    // just before it, whichever comes first.
                                    if (line.Contains(";"))
                                    {
                                        eoLine = (line.IndexOf(";") - 1);
                                    }

                                    if (line.Contains("'"))
                                    {
                                        eoLine = Math.Min(eoLine, (line.IndexOf("'") - 1));
                                    }

                                    // extract keyword and value pair
                                    int pEqual = line.IndexOf("=");
                                    // A line with no '=', or one that starts with '=', has no key:
                                    // execution breaks into an attached debugger and the line is
                                    // skipped.
                                    if (pEqual <= 0)
                                    {
                                        Debugger.Break(); // invalid.
                                        continue;
                                    }

                                    string key = line.Substring(0, pEqual).Trim()?.ToLower();
                                    // Example for "Port = 80 ; note": '=' is at 5 and ';' at 10,
                                    // so eoLine is 9; Substring(6, 4) is " 80 ", trimmed to "80".
                                    string value = line.Substring(pEqual + 1, eoLine - pEqual).Trim();
                                    if (value.StartsWith("\""))
                                    {
                                        // A quoted value is re-cut at the last double quote on the
                                        // line, so comment characters inside quotes survive: for
                                        // N="a;b" the first cut gives "\"a", and the re-cut gives
                                        // "\"a;b\"".
                                        eoLine = line.LastIndexOf("\"");
                                        value = line.Substring(pEqual + 1, eoLine - pEqual).Trim();
                                        // These three replacements remove spaces around a comma
                                        // between quoted items, so "x" , "y" and "x", "y" both
                                        // become "x","y".
                                        if (value.Contains("\" , \""))
                                        {
                                            value = value.Replace("\" , \"", "\",\"");
                                        }

                                        if (value.Contains("\", \""))
                                        {
                                            value = value.Replace("\", \"", "\",\"");
                                        }

                                        if (value.Contains("\" ,\""))
                                        {
                                            value = value.Replace("\" ,\"", "\",\"");
                                        }

                                        // Only a single quoted item loses its outer quotes, so
                                        // "a;b" is stored as a;b while a quoted list keeps all its
                                        // quotes.
                                        if (!value.Contains("\",\""))
                                        {
                                            value = value.Substring(1, value.Length - 2);
                                        }
                                    }

                                    // A key repeated within a section keeps its first value, and a
                                    // blank key is skipped.
                                    if (section != null && !string.IsNullOrWhiteSpace(key) && !m_sections[section].ContainsKey(key))
                                    {
                                        m_sections[section].Add(key, value);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            private string NewLine() // | Returns the line ending of m_ini: "\n" if it has no "\r\n", else "\r\n".
            {
                // Empty text contains no "\n", so a new document uses "\r\n".
                return m_ini.Contains("\n") && !m_ini.Contains("\r\n") ? "\n" : "\r\n";
            }

            #endregion

            #region < Read Methods >

            public string Read(string section, string key) // | Returns string value or null (if key not found).
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                // An empty value counts as a missing key, so a line written as key= reads back as
                // null.
                if (m_sections.ContainsKey(_section) && m_sections[_section].ContainsKey(_key) && !string.IsNullOrEmpty(m_sections[_section][_key]))
                {
                    return m_sections[_section][_key];
                }
                else
                {
                    return null;
                }
            }

            public string Read(string section, string key, string defaultValue) // | Returns string value or default value (if key not found).
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                // defaultValue is also returned when the key exists with an empty value, which is
                // what Write stores for a null argument.
                if (m_sections.ContainsKey(_section) && m_sections[_section].ContainsKey(_key) && !string.IsNullOrEmpty(m_sections[_section][_key]))
                {
                    return m_sections[_section][_key];
                }
                else
                {
                    return defaultValue;
                }
            }

            public Guid? Read(string section, string key, Guid? defaultValue) // | Returns Guid value or default value (if key not found).
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                if (m_sections.ContainsKey(_section) && m_sections[_section].ContainsKey(_key) && !string.IsNullOrEmpty(m_sections[_section][_key]))
                {
                    // Guid.Parse throws FormatException on text that is not a GUID; the default
                    // covers only missing or empty values, not malformed ones.
                    return Guid.Parse(m_sections[_section][_key]);
                }
                else
                {
                    return defaultValue;
                }
            }

            public short? Read(string section, string key, short? defaultValue) // | Returns integer value or default value (if key not found).
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                if (m_sections.ContainsKey(_section) && m_sections[_section].ContainsKey(_key) && !string.IsNullOrEmpty(m_sections[_section][_key]))
                {
                    // Visual Basic conversion rules apply: non-numeric text throws
                    // InvalidCastException instead of yielding defaultValue, and a number outside
                    // the short range throws OverflowException.
                    return Conversions.ToShort(m_sections[_section][_key]);
                }
                else
                {
                    return defaultValue;
                }
            }

            public int? Read(string section, string key, int? defaultValue) // | Returns integer value or default value (if key not found).
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                if (m_sections.ContainsKey(_section) && m_sections[_section].ContainsKey(_key) && !string.IsNullOrEmpty(m_sections[_section][_key]))
                {
                    // Same behaviour as the short overload, with the int range.
                    return Conversions.ToInteger(m_sections[_section][_key]);
                }
                else
                {
                    return defaultValue;
                }
            }

            public long? Read(string section, string key, long? defaultValue) // | Returns long value or default value (if key not found).
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                if (m_sections.ContainsKey(_section) && m_sections[_section].ContainsKey(_key) && !string.IsNullOrEmpty(m_sections[_section][_key]))
                {
                    // Same behaviour as the short overload, with the long range.
                    return Conversions.ToLong(m_sections[_section][_key]);
                }
                else
                {
                    return defaultValue;
                }
            }

            public float? Read(string section, string key, float? defaultValue) // | Returns float value or default value (if key not found).
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                if (m_sections.ContainsKey(_section) && m_sections[_section].ContainsKey(_key) && !string.IsNullOrEmpty(m_sections[_section][_key]))
                {
                    // Conversion of fractional text follows the current culture, the same culture
                    // the float Write overload formats with.
                    return Conversions.ToSingle(m_sections[_section][_key]);
                }
                else
                {
                    return defaultValue;
                }
            }

            public double? Read(string section, string key, double? defaultValue) // | Returns double value or default value (if key not found).
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                if (m_sections.ContainsKey(_section) && m_sections[_section].ContainsKey(_key) && !string.IsNullOrEmpty(m_sections[_section][_key]))
                {
                    // Conversion of fractional text follows the current culture, the same culture
                    // the double Write overload formats with.
                    return Conversions.ToDouble(m_sections[_section][_key]);
                }
                else
                {
                    return defaultValue;
                }
            }

            public bool? Read(string section, string key, bool? defaultValue) // | Returns boolean value or default value (if key not found).
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                // Unlike the other overloads, an empty value is not filtered out here; it matches
                // no case below and falls through to defaultValue.
                if (m_sections.ContainsKey(_section) && m_sections[_section].ContainsKey(_key))
                {
                    string text = m_sections[_section][_key]?.ToLower();
                    switch (text)
                    {
                        case "true":
                        case "1":
                        // "-1" counts as true, the numeric value Visual Basic uses for True.
                        case "-1":
                        case "on":
                        case "yes":
                            {
                                return true;
                            }

                        case "false":
                        case "0":
                        case "off":
                        case "no":
                            {
                                return false;
                            }
                    }
                }

                // Reached for a missing key and for unrecognised text such as "maybe", so bad text
                // never throws.
                return defaultValue;
            }

            #endregion

            #region < Write Methods >

            public void Write(string section, string key, bool? value) // | Replaces or writes key pair value to section.
            {
                // Writes "True" or "False", which Read(bool?) accepts after lower-casing; a null
                // value writes an empty entry.
                Write(section, key, value.HasValue ? (value.Value ? "True" : "False") : null);
            }

            public void Write(string section, string key, short? value) // | Replaces or writes key pair value to section.
            {
                // ToString uses the current culture. A null value writes "key=" with an empty
                // value, which the Read overloads treat as missing.
                Write(section, key, value.HasValue ? value.Value.ToString() : null);
            }

            public void Write(string section, string key, int? value) // | Replaces or writes key pair value to section.
            {
                Write(section, key, value.HasValue ? value.Value.ToString() : null);
            }

            public void Write(string section, string key, long? value) // | Replaces or writes key pair value to section.
            {
                Write(section, key, value.HasValue ? value.Value.ToString() : null);
            }

            public void Write(string section, string key, float? value) // | Replaces or writes key pair value to section.
            {
                // The current culture decides the decimal separator written here.
                Write(section, key, value.HasValue ? value.Value.ToString() : null);
            }

            public void Write(string section, string key, double? value) // | Replaces or writes key pair value to section.
            {
                Write(section, key, value.HasValue ? value.Value.ToString() : null);
            }

            public void Write(string section, string key, string value) // | Replaces or writes key pair value to section.
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                // Searches run on this lower-cased copy so names match in any case, and the
                // indexes found are used to cut m_ini.
                string t = m_ini.ToLower();
                string nl = NewLine();
                int pStart;
                string search = string.Format("[{0}]", _section);
                // look for section exists
                if (t.StartsWith(search))
                {
                    // The heading is at the very start of the text, and pStart points just past
                    // its ']'.
                    pStart = search.Length;
                }
                else
                {
                    // Anywhere else a heading must follow a line ending, so text such as "[a]" in
                    // the middle of a value line is not taken for a heading.
                    search = string.Format("{0}[{1}]", nl, _section);
                    pStart = t.IndexOf(search);
                    if (pStart > -1) { pStart += search.Length; }
                }

                // add new section
                if (pStart == -1) // Not found.
                {
                    // On empty text, Write("B","y","2") gives "[B]\r\n\r\ny=2"; on non-blank text
                    // the same is appended after two line endings. The text gets the caller's
                    // casing, while the dictionary gets lower-cased names.
                    m_ini += string.Format("{0}[{1}]{2}{2}{3}={4}", (!string.IsNullOrWhiteSpace(t) ? string.Format("{0}{0}", nl) : ""), section, nl, key, value);
                    m_sections.Add(_section, new Dictionary<string, string>());
                    m_sections[_section].Add(_key, value);
                    return;
                }

                // section exists
                search = string.Format("{0}[", nl);
                // pEnd becomes the last character before the line ending that opens the next
                // heading, or the last character of the text, and bounds the key search to this
                // section.
                int pEnd = t.IndexOf(search, pStart); // find next section
                if (pEnd == -1) // No more sections.
                {
                    pEnd = (t.Length - 1); // eof.
                }
                else
                {
                    pEnd -= 1;
                }

                // change key value, with or without spaces around '='
                Match mKey = new Regex(string.Format(@"{0}[ \t]*{1}[ \t]*=", nl, Regex.Escape(_key))).Match(t, pStart);
                // The pattern requires the key at the start of a line, allowing spaces or tabs
                // before it and before '='. It scans from pStart and can match in a later section,
                // which the pKey < pEnd check rules out.
                int pKey = mKey.Success ? mKey.Index : -1;
                if (pKey > -1 && pKey < pEnd) // key exists in section
                {
                    int pEqual = t.IndexOf("=", pKey);
                    int eoLine = t.IndexOf(nl, pEqual);
                    if (eoLine == -1) { eoLine = t.Length - 1; }
                    // str1 keeps everything through '=' and str2 starts at the line ending, so the
                    // old value and any inline comment are replaced: "[a]\r\nx = 1 ; c\r\n[b]"
                    // written with x=5 becomes "[a]\r\nx =5\r\n[b]".
                    string str1 = m_ini.Substring(0, pEqual + 1);
                    // When the key line is last and has no line ending, str2 is empty and
                    // everything after '=' is replaced.
                    string str2 = eoLine < (m_ini.Length - 1) ? m_ini.Substring(eoLine) : "";
                    m_ini = string.Format("{0}{1}{2}", str1, value, str2);
                    m_sections[_section][_key] = value;
                    return;
                }

                // insert key + value in ini section
                string input = m_ini.Substring(0, pEnd + 1);
                // The rest of the text after pEnd starts with the line ending before the next
                // heading, or is empty at the end of the text.
                string input2 = pEnd < (m_ini.Length - 1) ? m_ini.Substring(pEnd + 1) : "";
                // A separator is added only if the section text does not already end with one: at
                // the end of the text, "[a]\r\nx=1" plus y=2 gives "[a]\r\nx=1\r\ny=2\r\n".
                m_ini = string.Format("{0}{1}{2}={3}{4}{5}", input, input?.EndsWith(nl) ?? false ? "" : nl, key, value, nl, input2);
                m_sections[_section].Add(_key, value);
            }

            /// <summary>
            /// Removes the heading line, every line up to the next heading and the line ending in
            /// front of the heading, then drops the section from the dictionary; a section that is
            /// not found leaves both unchanged.
            /// </summary>
            public void Delete(string section)
            {
                string _section = section?.ToLower();
                string t = m_ini.ToLower();
                string nl = NewLine();
                int pStart;
                // Unlike Write, the heading must be followed by a line ending, so a heading that
                // ends the text is not found.
                string search = string.Format("[{0}]{1}", _section, nl);
                if (t.StartsWith(search))
                {
                    pStart = 0;
                }
                else
                {
                    search = string.Format("{0}[{1}]{2}", nl, _section, nl);
                    // pStart here is the index of the line ending before the heading, so that
                    // ending is removed along with the section.
                    pStart = t.IndexOf(search);
                }

                // delete section
                if (pStart > -1)
                {
                    search = string.Format("{0}[", nl);
                    // Starting at pStart + 1 skips the line ending in front of this heading, which
                    // would otherwise match "nl[" itself.
                    int pEnd = t.IndexOf(search, pStart + 1);
                    if (pEnd == -1)
                    {
                        pEnd = t.Length - 1;
                    }
                    else
                    {
                        pEnd -= 1;
                    }

                    string str1 = pStart > 0 ? m_ini.Substring(0, pStart) : "";
                    string str2 = pEnd < (m_ini.Length - 1) ? m_ini.Substring(pEnd + 1) : "";
                    // Example: "[a]\r\nx=1\r\n[b]\r\ny=2" with Delete("b") finds pStart 8 and no
                    // later heading, which leaves "[a]\r\nx=1".
                    m_ini = string.Format("{0}{1}", str1, str2);
                    // When the deleted section was the last one, trailing line endings are
                    // stripped so the text does not end in blank lines.
                    if (string.IsNullOrWhiteSpace(str2))
                    {
                        while (m_ini.EndsWith(nl))
                        {
                            m_ini = m_ini.Substring(0, (m_ini.Length - nl.Length));
                        }
                    }
                    m_sections.Remove(_section);
                }
            }

            /// <summary>
            /// Removes one key line from both the text and the dictionary; nothing changes if the
            /// section heading or the key line is not found.
            /// </summary>
            public void Delete(string section, string key)
            {
                string _section = section?.ToLower();
                string _key = key?.ToLower();
                string t = m_ini.ToLower();
                string nl = NewLine();
                int pStart;
                string search = string.Format("[{0}]{1}", _section, nl);
                // find section
                if (t.StartsWith(search))
                {
                    // pStart is the first character of the section's first line after the heading.
                    pStart = search.Length;
                }
                else
                {
                    search = string.Format("{0}[{1}]{2}", nl, _section, nl);
                    pStart = t.IndexOf(search);
                    if (pStart > -1) { pStart += search.Length; }
                }

                if (pStart > -1)
                {
                    // find end of section
                    search = string.Format("{0}[", nl);
                    int pEnd = t.IndexOf(search, pStart);
                    if (pEnd == -1)
                    {
                        pEnd = t.Length - 1;
                    }
                    else
                    {
                        pEnd -= 1;
                    }

                    // find key in section
                    search = string.Format("{0}{1}=", "\n", _key);
                    // Matches only lines written exactly as key=, with no spaces before '='.
                    // Starting at pStart - 1 takes in the '\n' that ends the heading line, so the
                    // section's first key can match; pKey is the index of that '\n'.
                    int pKey = t.IndexOf(search, pStart - 1);
                    if (pKey > -1 && pKey < pEnd)
                    {
                        int eoLine = t.IndexOf(nl, (pKey + 1));
                        if (eoLine == -1) { eoLine = m_ini.Length - 1; }
                        string str1 = m_ini.Substring(0, pKey);
                        // str1 stops before the '\n' in front of the key line and str2 resumes at
                        // the last character of the key line's own ending, so exactly one line
                        // ending remains: for "[a]\r\nx=1\r\ny=2", Delete("a","x") gives pKey 4,
                        // eoLine 8, str1 "[a]\r" and str2 "\ny=2", producing "[a]\r\ny=2".
                        string str2 = eoLine < (m_ini.Length - 1) ? m_ini.Substring(eoLine + nl.Length - 1) : "";
                        m_ini = string.Format("{0}{1}", str1, str2);
                        m_sections[_section].Remove(_key);
                    }
                }
            }

            #endregion
        }
    }
}
