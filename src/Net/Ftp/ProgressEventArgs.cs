/*
 * Carries a pair of progress figures, completed and total, as longs. The constructor sets both
 * once, and the properties expose them read-only, stored exactly as given.
 */
using System;
namespace DALSATIX.Net.Ftp
{
    public class ProgressEventArgs : EventArgs
    {
        private long m_completed;
        public long Completed
        {
            get
            {
                return m_completed;
            }
        }

        private long m_total;
        public long Total
        {
            get
            {
                return m_total;
            }
        }

        public ProgressEventArgs(long completed, long total)
        {
            m_completed = completed;
            m_total = total;
        }
    }
}
