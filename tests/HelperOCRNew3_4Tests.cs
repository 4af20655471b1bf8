using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using GlobalParams;
using Hulu;
using Xunit;

namespace RecognizeMoney.Tests
{
    public class HelperOCRNew3_4Tests : IDisposable
    {
        readonly HelperOCRNew3_4 recognizer = new HelperOCRNew3_4();
        readonly BlockingCollection<decimal> amounts = new BlockingCollection<decimal>();

        public HelperOCRNew3_4Tests()
        {
            recognizer.RecognizeEvent += (money, sender) => amounts.Add(money);
        }

        public void Dispose()
        {
            recognizer.StopService();
        }

        static bool OcrRuns()
        {
            return Process.GetProcessesByName("DYOCRNEW").Length > 0;
        }

        [Fact]
        public void StartService_RunsTheOcrProgramAndRaisesItsAmount()
        {
            // The OCR reading is taken from DYOCRNEW.txt in the program folder. Empty content must
            // raise nothing.
            string text = Path.Combine(GlobalMemory.AppStartPath, "DYOCRNEW.txt");
            File.WriteAllText(text, "");
            recognizer.StartService();
            // Waits for the OCR program's window, found by its title.
            Assert.True(TestSupport.WaitUntil(() => WinAPI.FindWindow(null, "D11311") != IntPtr.Zero));
            decimal amount;
            // Nothing may be raised within 1 s while the file is empty.
            Assert.False(amounts.TryTake(out amount, 1000));

            File.WriteAllText(text, "12.5\n");
            Assert.Equal(12.5m, TestSupport.Next(amounts));
            recognizer.StopService();
            // StopService must end the DYOCRNEW process.
            Assert.True(TestSupport.WaitUntil(() => !OcrRuns()));
        }

        [Fact]
        public void StartService_WithoutTheOcrProgram_LogsAndStops()
        {
            string appStartPath = GlobalMemory.AppStartPath;
            // The empty folder holds no OCR program and also receives the log, so the message is
            // read from it.
            GlobalMemory.AppStartPath = TestSupport.TempFolder() + "/";
            try
            {
                recognizer.StartService();
                Assert.True(TestSupport.WaitUntil(() => TestSupport.LogText().Contains("未找到OCR程序")));
                Assert.False(OcrRuns());
            }
            finally
            {
                GlobalMemory.AppStartPath = appStartPath;
            }
        }
    }
}
