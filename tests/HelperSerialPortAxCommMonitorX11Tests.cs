using System;
using System.Collections.Concurrent;
using System.IO;
using GlobalParams;
using Xunit;

namespace RecognizeMoney.Tests
{
    public class HelperSerialPortAxCommMonitorX11Tests : IDisposable
    {
        readonly string folder = TestSupport.TempFolder();
        /// <summary>
        /// Saved at construction and restored in Dispose, since some tests redirect the log.
        /// </summary>
        readonly string appStartPath = GlobalMemory.AppStartPath;
        readonly BlockingCollection<decimal> amounts = new BlockingCollection<decimal>();
        HelperSerialPortAxCommMonitorX11 recognizer;

        /// <summary>
        /// LedSerialPortMoney is set before the recognizer is built.
        /// </summary>
        HelperSerialPortAxCommMonitorX11 Create(string port)
        {
            GlobalStatic.Ins.LedSerialPortMoney = port;
            recognizer = new HelperSerialPortAxCommMonitorX11();
            recognizer.RecognizeEvent += (money, sender) => amounts.Add(money);
            return recognizer;
        }

        public void Dispose()
        {
            recognizer.StopService();
            GlobalMemory.AppStartPath = appStartPath;
        }

        [Fact]
        public void StartService_RaisesTheAmountOfAFrameThePatternMatches()
        {
            // The port is a FIFO, so each WriteFrame reaches the monitor as one separate write.
            string port = TestSupport.MakeFifo(Path.Combine(folder, "led"));
            Create(port).StartService();
            // A frame the pattern does not match raises nothing, so only the 12.50 frame is
            // raised.
            TestSupport.WriteFrame(port, System.Text.Encoding.ASCII.GetBytes("total\r"));
            TestSupport.WriteFrame(port, TestSupport.Amount("12.50"));
            Assert.Equal(12.50m, TestSupport.Next(amounts));
            Assert.Empty(amounts);
        }

        [Fact]
        public void OnWriteSerialPortEvent_TakesThePortAndTextInstead_WithoutControlFrames()
        {
            string port = TestSupport.MakeFifo(Path.Combine(folder, "led"));
            var texts = new BlockingCollection<string>();
            // With this subscriber the port text goes here instead of RecognizeEvent, and the
            // three control frames before the amount are not passed on.
            Create(port).OnWriteSerialPortEvent += (name, data) => texts.Add(name + " " + data);
            recognizer.StartService();
            TestSupport.WriteFrame(port, 0x0C, 0x00);
            TestSupport.WriteFrame(port, 0x1B, 0x73, 0x32, 0x00);
            TestSupport.WriteFrame(port, 0x1B, 0x73, 0x02, 0x00);
            TestSupport.WriteFrame(port, TestSupport.Amount("7"));
            Assert.Equal(port + " \x1BQA7\r", TestSupport.Next(texts));
            Assert.Empty(texts);
            Assert.Empty(amounts);
        }

        [Fact]
        public void FindAutoLedCom_MonitorsTheListedSerialPorts()
        {
            // The /dev/ttyUSB name puts the FIFO among the listed serial ports. It lives in /dev,
            // so it is deleted afterwards.
            string port = TestSupport.MakeFifo("/dev/ttyUSB" + new Random().Next(100, 1000));
            try
            {
                Create(port).FindAutoLedCom();
                TestSupport.WriteFrame(port, TestSupport.Amount("3.20"));
                Assert.Equal(3.20m, TestSupport.Next(amounts));
            }
            finally
            {
                File.Delete(port);
            }
        }

        [Fact]
        public void StopService_EndsTheMonitoring()
        {
            string port = TestSupport.MakeFifo(Path.Combine(folder, "led"));
            Create(port).StartService();
            TestSupport.WriteFrame(port, TestSupport.Amount("4"));
            Assert.Equal(4m, TestSupport.Next(amounts));
            recognizer.StopService();
            TestSupport.WriteFrame(port, TestSupport.Amount("5"));
            decimal amount;
            // Once stopped, no amount may arrive within 1 s.
            Assert.False(amounts.TryTake(out amount, 1000));
        }

        [Fact]
        public void StartService_OnAPortThatDoesNotExist_LogsError253()
        {
            // The log goes to this test's folder, so the -253 error is read only from this run.
            GlobalMemory.AppStartPath = folder + "/";
            Create(Path.Combine(folder, "none")).StartService();
            Assert.False(recognizer.Active);
            Assert.Contains("error：-253", TestSupport.LogText());
        }
    }
}
