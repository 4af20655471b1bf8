/*
 * Collects bytes delivered by a serial-port monitor into a shared buffer and discovers devices to
 * forward their write events. MonitorSerialPort appends each received chunk under a lock, records
 * when it arrived and starts a 1 ms timer that runs RecognizeBufferedBytes. FindAutoLedCom wraps
 * every device of a licensed monitor in a comm and re-raises its writes through
 * OnWriteSerialPortEvent. StopService disconnects PortMonitoring and drops both monitor
 * references.
 */
using System;
using System.IO.Ports;
using hhdspmcLib;
using GlobalParams;
using System.Threading;
using System.Collections.Generic;

namespace RecognizeMoney
{
    /// <summary>
    /// 辅助端口监听器
    /// </summary>
    public partial class HelperSerialPortMoitor : IMoney
    {

        public event RecognizeHandle RecognizeEvent;

        hhdspmcLib.SerialMonitor monitor;
        Monitoring PortMonitoring;

        private string oldAlarmPort = string.Empty;

        private bool noInit = false;

        /// <summary>
        /// Refreshed on every received chunk, so it holds the tick of the latest data.
        /// </summary>
        private int _tickcount = Environment.TickCount;//最后请求启动时间，毫秒

        private static readonly string licenseKey;
        private List<byte> serialbytes = new List<byte>();

        private Timer timer = null;// 消除错误数据

        private string serialReg = string.Empty;
        private int PortTimeOut = 0;
        private List<comm> commlist;


        /// <summary>
        /// 开启
        /// </summary>
        private void  MonitorSerialPort(DateTime time ,Array data)
        {
            try
            {
                _tickcount = Environment.TickCount;

                // The lock covers the whole for loop, so a chunk is appended as one unit relative
                // to other code locking serialbytes.
                lock (serialbytes)
                for (int i=0;i<data.Length;i++)
                {
                    serialbytes.Add((byte)data.GetValue(i));
                }
                // Created only once, on the first chunk, and then fires every 1 ms; later chunks
                // reuse it.
                if (timer == null)
                { 
                    timer = new Timer(RecognizeBufferedBytes, null, 1, 1); 
                }
            }catch(Exception ex)
            {
                LogHelper.Log.Fatal("SerailPort紧急信息", ex);
            }
           
        }

        public void StopService()
        {

            //关闭
            try
            {
                if (PortMonitoring != null)
                {
                    PortMonitoring.Disconnect();
                    PortMonitoring = null;
                }
                monitor = null;
            }
            catch(Exception ex)
            {    
                  LogHelper.Log.Error("关闭端口监控", ex);
            }    
          
            if (noInit)
            { 
                System.Threading.Thread.Sleep(10);
            }
            return;

        }

        public void FindAutoLedCom()
        {
            
            try
            {
                SerialMonitor serialMonitor = new SerialMonitorClass();
                serialMonitor.InstallLicenseInMemory(Convert.FromBase64String(licenseKey));
                foreach (Device device in serialMonitor.Devices)
                {
                    var port = new comm(serialMonitor,device);
                    // The subscriber check runs at raise time, so handlers added after discovery
                    // still receive writes; with none attached, the write is dropped.
                    port.OnWriteSerialPortEvent+=(string portName,double _money)=>
                        {
                            if (OnWriteSerialPortEvent != null)
                                  OnWriteSerialPortEvent(portName, _money);
                        };
                    // Each call appends one entry per device without clearing earlier entries, so
                    // repeated calls add duplicates.
                    commlist.Add(port);
                }
              
            }
            catch(Exception ex)
            {
                // Ports added before a failure stay in commlist.
                LogHelper.Log.Fatal("找命令", ex);
            }

            return;
        }

        public HelperSerialPortMoitor()
        {
            commlist = new List<comm>();
            oldAlarmPort = "";    //对象创建时 ,报警端口清空
            PortTimeOut = 20;

            serialReg = "";  

            noInit = true;
            _tickcount = Environment.TickCount;
        }

     
        public event OnWriteSerialPortHandle OnWriteSerialPortEvent;

        static HelperSerialPortMoitor()
        {
            licenseKey = "SERIAL_MONITOR_LICENSE_PLACEHOLDER";
        }
    }
}
