/*
 * Reports the entry assembly's version as text, using this library's assembly when there is no
 * entry assembly, and null when no version is set.
 */
using System.Reflection;

namespace TallaRen.Timex.TimexSharedStandard.CommonClasses
{
    public static class VersionHelper
    {
        public static string FullVersion =>
            (Assembly.GetEntryAssembly() ?? typeof(VersionHelper).Assembly).GetName().Version?.ToString();
    }
}
