using System;
using System.IO;
using GlobalParams;

namespace LogHelper
{
    /// <summary>
    /// 日志：每天一个文件，位于程序目录的Log文件夹
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// One lock for all levels, so writes from different threads within this process never
        /// overlap in the day's file.
        /// </summary>
        static readonly object fileLock = new object();

        public static void Info(string message, Exception exception = null)
        {
            Write("INFO", message, exception);
        }

        public static void Error(string message, Exception exception)
        {
            Write("ERROR", message, exception);
        }

        public static void Fatal(string message, Exception exception)
        {
            Write("FATAL", message, exception);
        }

        static void Write(string level, string message, Exception exception)
        {
            // Every failure is swallowed, so logging never throws to the caller.
            try
            {
                // AppStartPath is read on every write, so changing it moves the log; the tests
                // rely on this.
                string folder = Path.Combine(GlobalMemory.AppStartPath, "Log");
                lock (fileLock)
                {
                    Directory.CreateDirectory(folder);
                    // The file name uses the date at write time. A null exception leaves only a
                    // trailing space after the message.
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + " " + exception + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
