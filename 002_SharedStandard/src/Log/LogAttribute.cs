/*
 * Class-level attribute carrying one flag, CountOnly, which defaults to true when omitted.
 */
using System;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LogAttribute : Attribute
    {
        public LogAttribute(bool countOnly = true)
        {
            CountOnly = countOnly;
        }

        public bool CountOnly { get; }
    }
}
