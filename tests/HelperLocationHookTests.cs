using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GlobalParams;
using Hulu;
using M_Model;
using Xunit;

namespace RecognizeMoney.Tests
{
    /// <summary>
    /// Each test gets a fresh recognizer. Dispose stops it, kills the ERP process and resets the
    /// shared settings it changed.
    /// </summary>
    public class HelperLocationHookTests : IDisposable
    {
        readonly string folder = TestSupport.TempFolder();
        /// <summary>
        /// Each line of this file is "&lt;window&gt; &lt;amount&gt;", and the hook reports from it.
        /// </summary>
        readonly string orders = Path.Combine(GlobalMemory.AppLocationhook, "位挂.txt");
        readonly BlockingCollection<decimal> amounts = new BlockingCollection<decimal>();
        readonly HelperLocationHook recognizer = new HelperLocationHook();
        Process erp;

        public HelperLocationHookTests()
        {
            recognizer.RecognizeEvent += (money, sender) => amounts.Add(money);
            // Appears as the second field of the hook arguments.
            GlobalStatic.Ins.LocationType = "2";
        }

        public void Dispose()
        {
            recognizer.StopService();
            if (erp != null && !erp.HasExited)
                erp.Kill();
            GlobalStatic.Ins.LocationPosFilePath = "";
            GlobalStatic.Ins.LocationDebug = false;
        }

        /// <summary>
        /// An ERP process named as LocationPosFilePath's file.
        /// </summary>
        void StartErp()
        {
            string file = Path.Combine(folder, "Pos.exe");
            // A copy of sleep gives a real process named "Pos", matching LocationPosFilePath's
            // file, alive for 60 s.
            File.Copy("/bin/sleep", file);
            erp = Process.Start(new ProcessStartInfo(file, "60") { UseShellExecute = false });
            GlobalStatic.Ins.LocationPosFilePath = file;
        }

        static Process[] Hooks()
        {
            return Process.GetProcessesByName("位挂");
        }

        static string Arguments(Process process)
        {
            // cmdline is NUL-separated, and field 1 is the first argument after the program path.
            return File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0')[1];
        }

        static IntPtr HookWindow()
        {
            return WinAPI.FindWindow("LocationHookClass", "LocationHookTitle");
        }

        decimal AmountAfter(string orderWindows)
        {
            File.WriteAllText(orders, orderWindows);
            // Amounts keep being raised, so those queued during the wait, which may predate the
            // file, are dropped and the next one is taken.
            Thread.Sleep(500);
            decimal stale;
            while (amounts.TryTake(out stale)) { }
            return TestSupport.Next(amounts);
        }

        [Fact]
        public void StartService_KeepsTheHookRunningWithTheErpAndRaisesTheOrderAmount()
        {
            StartErp();
            GlobalStatic.Ins.LocationLeft = 1;
            GlobalStatic.Ins.LocationTop = 2;
            GlobalStatic.Ins.LocationRight = 3;
            GlobalStatic.Ins.LocationBottom = 4;
            recognizer.StartService();
            Assert.True(TestSupport.WaitUntil(() => HookWindow() != IntPtr.Zero));
            Process hook = Hooks().Single();
            // After pid and type come left|top|right|bottom, in that order.
            Assert.Equal(erp.Id + "|2|1|2|3|4", Arguments(hook));
            Assert.Equal(12.50m, AmountAfter("0 12.50\n"));

            // A killed hook must be restarted while the ERP lives, and every hook must end once
            // the ERP is gone.
            hook.Kill();
            Assert.True(TestSupport.WaitUntil(() => Hooks().Any(p => p.Id != hook.Id)));
            erp.Kill();
            Assert.True(TestSupport.WaitUntil(() => Hooks().Length == 0));

            recognizer.StopService();
            // StopService deletes the order file.
            Assert.False(File.Exists(orders));
        }

        /// <summary>
        /// Window 0 or the hook's own window gives the amount's absolute value. Another window, or
        /// no line at all, gives 0.
        /// </summary>
        [Fact]
        public void OrderWindowTitles_GiveTheAmountByTheirRules()
        {
            StartErp();
            GlobalStatic.Ins.LocationDebug = true;
            recognizer.StartService();
            Assert.True(TestSupport.WaitUntil(() => HookWindow() != IntPtr.Zero));
            Assert.Equal(erp.Id + "|2", Arguments(Hooks().Single()));
            Assert.Equal(7.5m, AmountAfter("0 -7.5\n"));
            Assert.Equal(5m, AmountAfter(HookWindow() + " 5\n"));
            Assert.Equal(0m, AmountAfter("1 9.9\n"));
            Assert.Equal(0m, AmountAfter(""));
        }

        [Fact]
        public void ASubscriberThatThrows_DoesNotEndTheReports()
        {
            int calls = 0;
            // Only the first call throws. Later calls must still arrive.
            recognizer.RecognizeEvent += (money, sender) =>
            {
                if (Interlocked.Increment(ref calls) == 1)
                    throw new InvalidOperationException();
            };
            recognizer.StartService();
            Assert.True(TestSupport.WaitUntil(() => calls > 1));
        }

        [Fact]
        public void StartService_ForGS60_CopiesTheAddMoneyWindowFiles()
        {
            string appStartPath = GlobalMemory.AppStartPath;
            // Keeps the trailing separator AppStartPath needs.
            GlobalMemory.AppStartPath = folder + "/";
            try
            {
                Directory.CreateDirectory(Path.Combine(folder, "加钞窗口"));
                File.WriteAllText(Path.Combine(folder, "加钞窗口", "window.ini"), "ini");
                // For GS60, StartService copies the 加钞窗口 folder's files into the Locationhook
                // folder.
                GlobalStatic.Ins.CurrentMoneyRec = M_RecoginzeMoneyType.GS60可钞识别;
                recognizer.StartService();
                Assert.Equal("ini", File.ReadAllText(Path.Combine(GlobalMemory.AppLocationhook, "window.ini")));
            }
            finally
            {
                GlobalMemory.AppStartPath = appStartPath;
                // Resets to 定位挂钩, not to the value read before the test.
                GlobalStatic.Ins.CurrentMoneyRec = M_RecoginzeMoneyType.定位挂钩;
            }
        }
    }
}
