/*
 * Wraps an ActiveX serial-port monitor control, hosted on a hidden Form, and turns captured port
 * traffic into money amounts or raw text callbacks. The constructor creates the host form and the
 * control, then calls the private StartService(bool), which attaches the OnMonitor handler and, if
 * setup throws, runs an external batch file once and retries. Monitoring only begins when the
 * public StartService() or FindAutoLedCom() calls StartMonitor, which sets Active from the
 * control's result. Each OnMonitor event with control code 4 is decoded as GB18030 text. That text
 * goes to OnWriteSerialPortEvent subscribers, or, if there are none, is matched against the
 * configured regex to raise RecognizeEvent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using GlobalParams;
using System.Drawing;
using System.ComponentModel;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.IO;
using CommonHelper;
namespace RecognizeMoney
{
    /// <summary>
    /// 封装服务监控LIU-X11，紫光小金额控制器
    /// </summary>
    public class HelperSerialPortAxCommMonitorX11 : IMoney
    {
        /// <summary>
        /// 接收数据正则表达式分组过滤条件
        /// </summary>
        string GroupKey = GlobalStatic.Ins.LedSerialPortMoneyReg;
        /// <summary>
        /// 监控设备
        /// </summary>
        private AxCommMonitorX11.AxCCommMonitorX axCCommMonitorX = null;
        /// <summary>
        /// 串口通信连接标识，指定要监控的端口；例：“COM1”
        /// </summary>
        string Monitor = "MON=COM3";
        /// <summary>
        /// 容器
        /// </summary>
        private Control container = null;
        /// <summary>
        /// 监控是否已启动
        /// </summary>
        private bool _Active = false;
        /// <summary>
        /// 监控是否已启动
        /// </summary>
        public bool Active
        {
            get
            {
                return _Active;
            }
        }
        /// <summary>
        /// 接收串口数据后事件处理
        /// </summary>
        private OnWriteSerialPortHandleOCX onWriteSerialPortEvent = null;

        /// <summary>
        /// 初始
        /// </summary>
        public HelperSerialPortAxCommMonitorX11()
        {
            // The Form serves only as a parent so the ActiveX control can be sited; this class
            // never shows it.
            container = new Form();
            axCCommMonitorX = new AxCommMonitorX11.AxCCommMonitorX();
            // This only hosts the control and attaches the handler; no port is monitored until
            // StartService() or FindAutoLedCom() is called.
            StartService(true);
            LogHelper.Log.Info("start startMonitor：");
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="tryBackup">是否尝试使用预备方式启动</param>
        private void StartService(bool tryBackup = true)
        {
            try
            {
                // The control is set up between BeginInit and EndInit while it is added to its
                // parent; an exception anywhere in this block lands in the catch below.
                System.ComponentModel.ISupportInitialize init = axCCommMonitorX as System.ComponentModel.ISupportInitialize;
                init.BeginInit();
                axCCommMonitorX.Location = new System.Drawing.Point(1, 1);
                axCCommMonitorX.Name = "axCCommMonitorX";
                // A 1x1 size keeps the control practically invisible on its host.
                axCCommMonitorX.Size = new System.Drawing.Size(1, 1);
                this.axCCommMonitorX.OnMonitor += new AxCommMonitorX11.ICommMonitorXEvents_OnMonitorEventHandler(this.axCCommMonitorX_OnMonitorBillPutAndCoin);
                container.Controls.Add(axCCommMonitorX);
                container.ResumeLayout(false);
                init.EndInit();
                LogHelper.Log.Info((tryBackup ? "" : "执行备用方法") + "InitIOProcessController成功");
            }
            catch (System.Exception ex)
            {
                LogHelper.Log.Fatal((tryBackup ? "" : "执行备用方法") + "InitIOProcessController异常", ex);
                if (tryBackup)
                {
                    try
                    {
                        // Writes a one-line batch file, ocxcfg.blat, into the application folder
                        // with OCX="<app folder>\Monitor.exe", then runs it and waits for it to
                        // exit before the retry.
                        string appStartPath = GlobalParams.GlobalMemory.AppStartPath;
                        string path = Path.Combine(appStartPath, "Monitor.exe");
                        string cmdPath = Path.Combine(appStartPath, "ocxcfg.blat");
                        StringBuilder conf = new StringBuilder();
                        conf.AppendLine(string.Format("OCX=\"{0}\"", path));

                        // The batch only runs when WriteCMDContent reports success; if this inner
                        // block throws, the error is logged and the retry still happens.
                        if (CommonHelper.cmdHelper.WriteCMDContent(conf.ToString(), cmdPath))
                        {
                            CommonHelper.ProcessHelper.StartProcessWaitForExit(cmdPath, "CheckMoneyThreadCoin");
                        }
                    }
                    catch (Exception ex2)
                    {
                        LogHelper.Log.Fatal("启动ocxcfg.blat工具异常", ex2);
                    }
                    container.Controls.Remove(axCCommMonitorX);
                    this.axCCommMonitorX.OnMonitor -= new AxCommMonitorX11.ICommMonitorXEvents_OnMonitorEventHandler(this.axCCommMonitorX_OnMonitorBillPutAndCoin);
                    // The retry passes false, so the fallback runs at most once. The control is
                    // removed and its handler detached first so the retry does not add either
                    // twice.
                    StartService(false);
                }
            }
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void StartService()
        {
            // Monitors the port list from global config; StartMonitor records whether this
            // succeeded.
            StartMonitor(GlobalStatic.Ins.LedSerialPortMoney);
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="ports"></param>
        private void StartMonitor(string ports)
        {
            try
            {
                // Active reflects only the latest StartMonitor call that returned, so a failed
                // call sets it to false even after an earlier success; if the call throws, Active
                // keeps its old value.
                _Active = axCCommMonitorX.StartMonitor(Monitor, ports, false);
                string msg = "";
                if (!_Active)
                {
                    msg = "error：" + axCCommMonitorX.LastError;
                    // Codes other than the four listed leave only "error：" and the number in msg.
                    switch (axCCommMonitorX.LastError)
                    {
                        case -252:
                            msg = msg + "，MON为空";
                            break;
                        case -253:
                            msg = msg + "，警告::无效的端口号或端口被占用";
                            break;
                        case -254:
                            msg = msg + "，线程为空";
                            break;
                        case -255:
                            msg = msg + "，未知错误";
                            break;
                    }
                }
                LogHelper.Log.Info("StartService：开启紫光串口监控器（X11）" + (_Active ? "成功" : "失败：" + msg));
            }
            catch (System.Exception ex)
            {
                LogHelper.Log.Fatal("紫光小金额控制器，初始化时出现异常", ex);
            }
        }
        /// <summary>
        /// 接收串口数据后事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void axCCommMonitorX_OnMonitorBillPutAndCoin(object sender, AxCommMonitorX11.ICommMonitorXEvents_OnMonitorEvent e)
        {
            try
            {
                byte[] receData = null;
                string text = "";
                // dwSize is checked before vtData is read; with dwSize 0 nothing is decoded.
                if (e.dwSize > 0)//接收到的数据的总和
                {
                    // Only codes 3 and 4 are decoded; any other code leaves text empty and, not
                    // being 4, produces no output.
                    if (e.dwCtrlCode == 3 || e.dwCtrlCode == 4)
                    {
                        receData = (byte[])e.vtData;
                        LogHelper.Log.Info("发送:" + receData.ByteToString());

                        // Fixed frames are dropped before decoding: the two-byte frame 0C 00, and
                        // four-byte frames ending in 00 that start 1B 73 32 or 1B 73 02 (115 and
                        // 50 are the decimal forms of 0x73 and 0x32). Returning skips both
                        // forwarding and regex matching.
                        if (receData != null && receData.Length == 2 && receData[0] == 0x0C && receData[1] == 0)
                        {
                            return;
                        }

                        if (receData != null && receData.Length == 4 && receData[3] == 0x00)
                        {
                            if (receData[0] == 0x1B && receData[1] == 115 && receData[2] == 50)
                            {
                                return;
                            }
                            if (receData[0] == 0x1B && receData[1] == 0x73 && receData[2] == 0x02)
                            {
                                return;
                            }
                        }
                        // The remaining bytes become the text used by both the subscriber callback
                        // and the regex.
                        text = System.Text.Encoding.GetEncoding("GB18030").GetString(receData);
                    }
                }
                // Only control code 4 is passed on. Code 3 is logged and decoded but goes no
                // further. If dwSize is 0, text stays "" and an empty string is still forwarded or
                // matched.
                if (e.dwCtrlCode == 4)
                {
                    if (onWriteSerialPortEvent != null)
                    {
                        onWriteSerialPortEvent(e.sPortName, text);
                    }
                    else
                    {
                        // Example: if text produces two matches whose money groups are 5 and 10,
                        // only the last, 10, is reported.
                        var mc = Regex.Matches(text, GroupKey);
                        if (mc.Count > 0)
                        {
                            // A money value that does not parse, including an empty group, is
                            // reported as decimal.MinValue instead of being skipped, so
                            // RecognizeEvent handlers need to check for it.
                            decimal _money = decimal.TryParse(mc[mc.Count - 1].Groups["money"].Value, out _money) ? _money : decimal.MinValue;

                            if (RecognizeEvent != null)
                            {

                                // The second argument from this path is always null.
                                RecognizeEvent(_money, null);

                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log.Fatal("处理串口报文时出现异常", ex);
            }
        }
        /// <summary>
        /// 停止
        /// </summary>
        public void StopService()
        {
            try
            {
                // After the first call the field is null, so a second StopService does nothing;
                // later StartMonitor calls then throw inside their try and are only logged.
                if (axCCommMonitorX != null)
                {
                    axCCommMonitorX.StopMonitor();
                    container.Controls.Remove(axCCommMonitorX);
                    axCCommMonitorX.Dispose();
                    axCCommMonitorX = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error("触发点录比对停止紫光服务遇到异常", ex);
            }
        }
        /// <summary>
        /// 接收串口数据后事件处理
        /// </summary>
        public event OnWriteSerialPortHandleOCX OnWriteSerialPortEvent
        {
            add
            {
                // Subscribing without a lock: combine with the current delegate and publish it
                // with CompareExchange; if another thread changed the field in between, temp holds
                // the newer value and the loop retries from it.
                OnWriteSerialPortHandleOCX temp = onWriteSerialPortEvent;
                OnWriteSerialPortHandleOCX orig;
                do
                {
                    orig = temp;
                    OnWriteSerialPortHandleOCX newEvent = (OnWriteSerialPortHandleOCX)Delegate.Combine(orig, value);
                    temp = System.Threading.Interlocked.CompareExchange(ref onWriteSerialPortEvent, newEvent, orig);
                } while (temp != orig);
            }
            remove
            {
                // Same retry loop as add; removing a handler that was never added leaves the
                // delegate unchanged.
                OnWriteSerialPortHandleOCX temp = onWriteSerialPortEvent;
                OnWriteSerialPortHandleOCX orig;
                do
                {
                    orig = temp;
                    OnWriteSerialPortHandleOCX newEvent = (OnWriteSerialPortHandleOCX)Delegate.Remove(orig, value);
                    temp = System.Threading.Interlocked.CompareExchange(ref onWriteSerialPortEvent, newEvent, orig);
                } while (temp != orig);
            }
        }
        /// <summary>
        /// 查找自动点烛端口
        /// </summary>
        public void FindAutoLedCom()
        {
            try
            {
                string _port = "";
                // Joins every port name the system reports with ';', so COM1 and COM3 become
                // "COM1;COM3", and passes the whole list to StartMonitor.
                string[] serialPorts = SerialPort.GetPortNames();
                for (int i = 0; i < serialPorts.Length; i++)
                {
                    _port += serialPorts[i] + ";";
                }
                // With no ports the string stays empty, monitoring is not started, and Active
                // keeps its previous value.
                if (string.IsNullOrWhiteSpace(_port))
                {
                    return;
                }
                _port = _port.TrimEnd(';');
                StartMonitor(_port);
            }
            catch (System.Exception ex)
            {
                LogHelper.Log.Fatal("查找点录比对端口异常.", ex);
            }
        }
        /// <summary>
        /// 识别结果反馈事件
        /// </summary>
        public event RecognizeHandle RecognizeEvent;
    }
}
