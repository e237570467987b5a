/*
 * Gives the application's name: the entry assembly's simple name, or the current process name when
 * there is no entry assembly.
 */
using System.Diagnostics;
using System.Reflection;

namespace TallaRen.Timex.TimexSharedStandard.CommonClasses
{
    public static class TimexProcessNameHelper
    {
        public static string GetTimexAppName()
        {
            return Assembly.GetEntryAssembly()?.GetName().Name ?? Process.GetCurrentProcess().ProcessName;
        }
    }
}
