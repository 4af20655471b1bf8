using System.Collections.Concurrent;
using GlobalParams;
using Xunit;

namespace RecognizeMoney.Tests
{
    public class HelperSerialPortMoitorTests
    {
        [Fact]
        public void FindAutoLedComAndStartService_StopAtTheLicence()
        {
            string appStartPath = GlobalMemory.AppStartPath;
            // A fresh folder, so the log holds only this test's lines.
            GlobalMemory.AppStartPath = TestSupport.TempFolder() + "/";
            try
            {
                GlobalStatic.Ins.LedSerialPortMoney = "/dev/ttyS0";
                var recognizer = new HelperSerialPortMoitor();
                var raised = new BlockingCollection<string>();
                recognizer.RecognizeEvent += (money, sender) => raised.Add("amount");
                recognizer.OnWriteSerialPortEvent += (port, money) => raised.Add(port);
                recognizer.FindAutoLedCom();
                recognizer.StartService();
                recognizer.StopService();
                Assert.Contains("FATAL 找命令", TestSupport.LogText());
                Assert.Contains("FATAL 开启端口监控", TestSupport.LogText());
                Assert.Empty(raised);
            }
            finally
            {
                GlobalMemory.AppStartPath = appStartPath;
            }
        }
    }
}
