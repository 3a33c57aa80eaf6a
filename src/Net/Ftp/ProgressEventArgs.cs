using System;
namespace DALSATIX.Net.Ftp
{
    /// <summary>
    /// Progress snapshot for a file transfer; both values are fixed at construction, so each report
    /// needs a new instance.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        private long _Completed;
        public long Completed
        {
            get
            {
                return _Completed;
            }
        }

        private long _Total;
        public long Total
        {
            get
            {
                return _Total;
            }
        }

        /// <summary>
        /// No check ties completed to total; a caller may pass completed greater than total, or a
        /// zero total.
        /// </summary>
        public ProgressEventArgs(long completed, long total)
        {
            _Completed = completed;
            _Total = total;
        }
    }
}
