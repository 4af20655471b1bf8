using System;
using System.IO;

namespace GlobalParams
{
    /// <summary>
    /// AppStartPath ends with exactly one separator, and code appends to it directly, so anything
    /// that sets it must keep that form.
    /// </summary>
    public static class GlobalMemory
    {
        /// <summary>
        /// 程序目录，以分隔符结尾
        /// </summary>
        public static string AppStartPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        /// <summary>
        /// 定位挂钩程序目录
        /// </summary>
        public static string AppLocationhook
        {
            // Recomputed on every read, so it follows later changes to AppStartPath.
            get { return Path.Combine(AppStartPath, "Locationhook"); }
        }
    }
}
