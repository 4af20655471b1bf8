using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GlobalParams;
using Xunit;

// The recognizers share GlobalStatic.Ins, the log and the X display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecognizeMoney.Tests
{
    static class TestSupport
    {
        public static string TempFolder()
        {
            // A new folder on every call; none is deleted.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Run(string file, string arguments)
        {
            // Waits for the program to end; its exit code is not checked.
            Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }).WaitForExit();
        }

        public static string MakeFifo(string path)
        {
            Run("mkfifo", path);
            return path;
        }

        /// <summary>
        /// Writes one frame as a program writes to a port, then lets the reader take it alone.
        /// </summary>
        public static void WriteFrame(string fifo, params byte[] frame)
        {
            // Opening a FIFO for writing blocks until a reader opens it, so the 5 s limit fails
            // the test when nothing monitors the port.
            Assert.True(Task.Run(() => File.WriteAllBytes(fifo, frame)).Wait(5000), "no reader on " + fifo);
            // Gives the reader time to take this frame alone, so two frames do not arrive as one
            // read.
            Thread.Sleep(300);
        }

        public static byte[] Amount(string digits)
        {
            // Amount("7") gives the bytes of "\x1BQA7\r", which the default LedSerialPortMoneyReg
            // matches.
            return System.Text.Encoding.ASCII.GetBytes("\x1BQA" + digits + "\r");
        }

        public static string LogText()
        {
            // Today's log under the current AppStartPath; "" until something is logged.
            string file = Path.Combine(GlobalMemory.AppStartPath, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>
        /// Takes the next value, failing after 10 s.
        /// </summary>
        public static T Next<T>(BlockingCollection<T> values)
        {
            T value;
            Assert.True(values.TryTake(out value, 10000), "nothing raised");
            return value;
        }

        public static bool WaitUntil(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about 10 s, then checks once more.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }
    }
}
