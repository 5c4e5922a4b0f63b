// Stand-in for the progress event data of the maker's utility library (UtilsUC), as 010 raises it:
// carries the amount done, the total and the flag the caller passes.
using System;

namespace UtilsUC
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int done, int total, bool flag)
        {
            Done = done;
            Total = total;
            Flag = flag;
        }

        public int Done { get; }
        public int Total { get; }
        public bool Flag { get; }
    }
}
