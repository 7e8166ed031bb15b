/*
 * Carries one progress report: total step count, current step, and optional header and detail
 * texts, where null leaves the shown text as it is.
 */
using System;

namespace WelviDor.Views
{
    public class ProgressEventArgs : EventArgs
    {
        public int Count { get; set; }
        public int Current { get; set; }
        public string Header { get; set; }
        public string Detail { get; set; }

        public ProgressEventArgs(int count, int current, string header = null, string detail = null)
        {
            Count = count;
            Current = current;
            Header = header;
            Detail = detail;
        }
    }
}
