/*
 * Offers a timing API whose methods do nothing and whose ElapsedMilliseconds always returns zero,
 * so calls to it measure no time. CallerMemberName fills name with the calling member when the
 * caller omits it.
 */
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

namespace WelnoVex
{
    public class Stopwatch
    {
        public Stopwatch()
        {
        }

        public void Start(string message = "", [CallerMemberName] string name="")
        {
        }

        public void Stop(string message = "", [CallerMemberName] string name = "")
        {
        }

        public void Elapsed(string message = "", [CallerMemberName] string name = "")
        {
        }

        public long ElapsedMilliseconds
        {
            get { return 0L; }
        }
    }
}
