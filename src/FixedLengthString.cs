/*
 * Holds a string that is always exactly the length fixed at construction: shorter values are
 * padded with spaces and longer ones are truncated. A new instance with no initial value is filled
 * with NUL characters. Example with 5 characters: "ab" is stored as "ab   " and "abcdefg" as
 * "abcde".
 */
using System;
using Microsoft.VisualBasic;

namespace DALSATIX
{
    // This class exists to support things like fixed length character arrays within structures.
    public class FixedLengthString
    {
        private string m_value;

        private readonly int m_maxChars;

        public FixedLengthString(int maxChars) {
            if (maxChars <= 0) throw new ArgumentOutOfRangeException(nameof(maxChars));

            m_maxChars = maxChars;
            m_value    = new string('\0', m_maxChars);
        }

        public FixedLengthString(int maxChars, string initialValue) {
            const char ch = ' ';

            if (maxChars <= 0) throw new ArgumentOutOfRangeException(nameof(maxChars));

            m_maxChars = maxChars;
            // Strings.Len returns 0 for null, so a null initial value becomes all spaces.
            int length = Strings.Len(initialValue);
            
            if (length < maxChars){ m_value = initialValue + new string(ch, m_maxChars - length); }
            else if (length        == maxChars){ m_value = initialValue; }
            else                                { m_value = initialValue[..m_maxChars]; }
        }

        public override string ToString() {
            return Value;
        }

        public string Value {
            get { return m_value; }
            
            // Applies the same pad-or-truncate rule as the constructor, so a null value also
            // becomes all spaces.
            set {
                const char ch = ' ';
                if (Strings.Len(value) >= m_maxChars){ m_value = value[..m_maxChars]; }
                else                                 { m_value = value + new string(ch, m_maxChars - Strings.Len(value)); }
            }
        }
    }
}
