#nullable enable

using System;
using System.IO;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    /// <summary>
    /// Предоставляет файловые пути для журналов TIMEX.
    /// </summary>
    public static class TimexLogPaths
    {
        /// <summary>
        /// Возвращает общую базовую директорию журналов TIMEX.
        /// </summary>
        public static string LogDirectory =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "TallaRen", "Timex", "Log");

        /// <summary>
        /// Возвращает каталог журналов для текущего пользователя.
        /// </summary>
        public static string GetUserLogDirectory()
        {
            // Each OS account gets its own subdirectory, so processes run under different users
            // never share a log file.
            return Path.Combine(LogDirectory, Environment.UserName);
        }
    }
}
