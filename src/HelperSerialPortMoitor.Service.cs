using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GlobalParams;
using hhdspmcLib;

namespace RecognizeMoney
{
    public partial class HelperSerialPortMoitor
    {
        /// <summary>
        /// 监控客显端口
        /// </summary>
        public void StartService()
        {
            // Any failure, including no device named exactly LedSerialPortMoney, is logged as
            // fatal and leaves the port unmonitored.
            try
            {
                // The pattern is read once here, so changing the setting takes effect only on the
                // next StartService.
                serialReg = GlobalStatic.Ins.LedSerialPortMoneyReg;
                monitor = new SerialMonitorClass();
                monitor.InstallLicenseInMemory(Convert.FromBase64String(licenseKey));
                PortMonitoring = monitor.Connect(monitor.Devices.First(d => d.Name == GlobalStatic.Ins.LedSerialPortMoney));
                PortMonitoring.OnWrite += MonitorSerialPort;
            }
            catch (Exception ex)
            {
                LogHelper.Log.Fatal("开启端口监控", ex);
            }
        }

        /// <summary>
        /// 端口PortTimeOut毫秒没有新数据后，识别收到的数据
        /// </summary>
        private void RecognizeBufferedBytes(object state)
        {
            // Recognizes only after PortTimeOut ms without new data, so a frame split over several
            // writes is decoded whole.
            string text;
            lock (serialbytes)
            {
                // The int subtraction stays correct when Environment.TickCount wraps, as long as
                // it is unchecked.
                if (serialbytes.Count == 0 || Environment.TickCount - _tickcount < PortTimeOut)
                    return;
                // Decoding and clearing inside the lock keeps bytes that arrive afterwards for the
                // next round.
                text = Encoding.GetEncoding("GB18030").GetString(serialbytes.ToArray());
                serialbytes.Clear();
            }
            var mc = Regex.Matches(text, serialReg);
            if (mc.Count > 0 && RecognizeEvent != null)
            {
                // Only the last match counts. A match that does not parse raises decimal.MinValue
                // instead of nothing; for example "\x1BQA1.2.3\r" matches the default pattern.
                decimal _money = decimal.TryParse(mc[mc.Count - 1].Groups["money"].Value, out _money) ? _money : decimal.MinValue;
                RecognizeEvent(_money, this);
            }
        }

        /// <summary>
        /// 单个端口的监控：端口写出的每个金额触发OnWriteSerialPortEvent
        /// </summary>
        class comm
        {
            readonly string portName;

            public event OnWriteSerialPortHandle OnWriteSerialPortEvent;

            public comm(SerialMonitor serialMonitor, Device device)
            {
                portName = device.Name;
                serialMonitor.Connect(device).OnWrite += Write;
            }

            void Write(DateTime time, Array data)
            {
                // Each write is decoded alone, so a frame split across two writes does not match.
                string text = Encoding.GetEncoding("GB18030").GetString((byte[])data);
                // The pattern is read on every write, so a new setting applies at once here.
                foreach (Match match in Regex.Matches(text, GlobalStatic.Ins.LedSerialPortMoneyReg))
                {
                    double money;
                    if (double.TryParse(match.Groups["money"].Value, out money) && OnWriteSerialPortEvent != null)
                        OnWriteSerialPortEvent(portName, money);
                }
            }
        }
    }
}
