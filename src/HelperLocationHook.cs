using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CommonHelper;
using GlobalParams;
using Hulu;
using LogHelper;
using M_Model;

namespace RecognizeMoney
{
    /// <summary>
    /// 定位挂钩
    /// 下单窗口激活状态主动发送坐标值
    /// </summary>
    public class HelperLocationHook : IMoney
    {
        /// <summary>
        /// 文件名
        /// </summary>
        string file;
        /// <summary>
        /// 定位挂钩程序名
        /// </summary>
        string hookFileName;
        /// <summary>
        /// 窗口激活定位线程
        /// </summary>
        Thread threadMain;
        /// <summary>
        /// 当前下单窗口子线程
        /// </summary>
        Thread threadChildCurrentOrderWnd;
        /// <summary>
        /// 是否退出
        /// </summary>
        bool Exit;
        /// <summary>
        /// 是否正在工作
        /// </summary>
        bool IsWork;
        /// <summary>
        /// 是否定位挂钩在工作
        /// </summary>
        bool IsLocationWebWork;
        /// <summary>
        /// 识钞完毕回调
        /// </summary>
        RecognizeHandle recHandle;


        /// <summary>
        /// 开启挂钩线程
        /// 当前erp窗口激活发定位坐标
        /// </summary>
        /// <returns></returns>
        public void StartService()
        {
            // Stops any earlier threads and kills a leftover hook so two loops never drive it at
            // once.
            StopService();
            try
            {
                string appPath = Path.Combine(GlobalMemory.AppStartPath, "加钞窗口");
                // Files are copied only for this recognizer type and only when the source folder
                // exists. Existing files are overwritten, and a file that fails to copy is
                // skipped.
                if (Directory.Exists(appPath) && GlobalStatic.Ins.CurrentMoneyRec == M_RecoginzeMoneyType.GS60可钞识别)
                {
                    if (!Directory.Exists(GlobalMemory.AppLocationhook)) Directory.CreateDirectory(GlobalMemory.AppLocationhook);
                    foreach (var p in Directory.EnumerateFiles(appPath))
                    {
                        try
                        {
                            File.Copy(p, Path.Combine(GlobalMemory.AppLocationhook, Path.GetFileName(p)), true);
                        }
                        catch { }
                    }
                }
            }
            catch { }
            int sleep = 100;
            IsWork = true;
            // Must come after StopService, which sets Exit to true.
            Exit = IsLocationWebWork = false;

            #region  当前下单窗口子线程
            threadChildCurrentOrderWnd = new Thread(new ThreadStart(() =>
                {
                    int nStart = Environment.TickCount;
                    // A thread that a later StartService has replaced ends too.
                    while (!Exit && threadChildCurrentOrderWnd == Thread.CurrentThread)
                    {
                        // Less than 100 ms has passed since the last run. The 20 ms naps keep the
                        // wake-up close to the interval and let Exit be seen quickly.
                        if (nStart + sleep > Environment.TickCount)
                        {
                            Thread.Sleep(20);
                            continue;
                        }
                        nStart = Environment.TickCount;
                        // With no subscribers the window scan is skipped, but the timing carries
                        // on.
                        RecognizeHandle handle = recHandle;
                        if (handle == null)
                            continue;

                        // Reset every tick, so subscribers get 0 when the hook window or an order
                        // window is missing. If several children match, the last one scanned sets
                        // the amount.
                        decimal money = 0m;
                        try
                        {
                            IntPtr MainWindowFormHandle = WinAPI.FindWindow("LocationHookClass", "LocationHookTitle");
                            if (MainWindowFormHandle != IntPtr.Zero)
                            {
                                List<IntPtr> ls = WinAPI.EnumChildWindows(MainWindowFormHandle) ?? new List<IntPtr>();
                                string title;
                                foreach (IntPtr item in ls)
                                {
                                    title = WinAPI.GetWindowText(item);
                                    int num;
                                    string[] v;
                                    if (!title.StartsWith("【门店下单】"))
                                    {
                                        continue;
                                    }
                                    // The title after the prefix is split on spaces: field 0 is a
                                    // window handle as an integer, and field 1 holds the amount.
                                    // For "【门店下单】1234 56.80", v is {"1234", "56.80"}. A title with
                                    // no space has no v[1], and the exception ends this tick's
                                    // scan.
                                    v = title.Replace("【门店下单】", "").Split(' ');
                                    num = v[0].ToInt(0);
                                    // A handle of 0, which an unparsable field also gives, skips
                                    // this check. A nonzero handle that no longer names a window
                                    // clears the amount.
                                    if (num != 0 && WinAPI.IsWindow((IntPtr)num) == 0)
                                    {
                                        money = 0m;
                                        continue;
                                    }
                                    title = CommonHelper.SingleClass.CharDeal.OnlyNumber(v[1]);
                                    decimal.TryParse(title, out money);
                                    // Negative amounts are reported as positive.
                                    money = Math.Abs(money);
                                }
                            }
                        }
                        catch { }
                        // Called on this background thread every 100 ms, even with 0, so Windows
                        // Forms subscribers must marshal to the UI thread themselves. A subscriber's
                        // exception is dropped.
                        try
                        {
                            handle(money, this);
                        }
                        catch { }
                    }
                }
                    ));
            threadChildCurrentOrderWnd.Priority = ThreadPriority.Highest;
            threadChildCurrentOrderWnd.Start();
            #endregion

            #region 窗口激活定位线程
            threadMain = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // The ERP path is checked only once. If it is missing, the thread logs and
                    // ends, and the hook stays off until StartService runs again.
                    if (File.Exists(GlobalStatic.Ins.LocationPosFilePath))
                    {
                        int nStart = Environment.TickCount;
                        while (true)
                        {
                            IsLocationWebWork = false;
                            if (Exit)
                            {
                                break;
                            }
                            if (nStart + sleep > Environment.TickCount)
                            {
                                Thread.Sleep(20);
                                continue;
                            }
                            nStart = Environment.TickCount;
                            int processId = GetErpPid();
                            // If there is no ERP process or the launch fails, it retries on the
                            // next 100 ms tick.
                            if (processId == 0 || !StartHook(processId))
                            {
                                continue;
                            }

                            //工作
                            IsLocationWebWork = true;
                            nStart = Environment.TickCount;
                            while (!Exit)
                            {
                                if (nStart + sleep > Environment.TickCount)
                                {
                                    Thread.Sleep(20);
                                    continue;
                                }
                                nStart = Environment.TickCount;
                                // A different pid means the ERP exited (pid 0) or restarted. The
                                // hook is killed, and the outer loop relaunches it against the new
                                // pid.
                                if (processId != GetErpPid())
                                {
                                    KillHook();
                                    IsLocationWebWork = false;
                                    break;
                                }
                                // Relaunch only when the hook has exited while the same ERP
                                // process still runs.
                                if (ProcessHelper.ProcessIsExist(hookFileName))
                                {
                                    continue;
                                }
                                if (!StartHook(processId))
                                {
                                    KillHook();
                                    IsLocationWebWork = false;
                                    break;
                                }
                                IsLocationWebWork = true;
                            }
                        }
                    }
                    else
                    {
                        LogHelper.Log.Info("定位坐标文件不存在", null);
                    }
                }
                catch (Exception ep)
                {
                    LogHelper.Log.Fatal("当前下单窗口子线程开启工作出错", ep);
                }
            }
                ));
            threadMain.Priority = ThreadPriority.Highest;
            threadMain.Start();
            #endregion
        }

        /// <summary>
        /// 结束定位挂钩程序
        /// </summary>
        void KillHook()
        {
            try
            {
                // Names compare case-insensitively with any ".exe" dropped, so "位挂.exe" matches
                // the process name "位挂". Every process with that name is killed, whoever started
                // it.
                string hookProcessName = this.hookFileName.ToLower();
                if (hookProcessName.EndsWith(".exe"))
                {
                    hookProcessName = hookProcessName.Substring(0, hookProcessName.Length - 4);
                }

                Process[] processes = Process.GetProcesses();

                foreach (Process process in processes)
                {
                    string process_name = process.ProcessName.ToLower();
                    if (process_name.EndsWith(".exe"))
                    {
                        process_name = process_name.Substring(0, process_name.Length - 4);
                    }
                    if (process_name == hookProcessName)
                    {
                        process.Kill();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 开启定位挂钩程序
        /// </summary>
        /// <param name="erpPid">erp进程id</param>
        /// <returns></returns>
        bool StartHook(int erpPid)
        {
            Thread.Sleep(100);

            System.Diagnostics.ProcessStartInfo info = new ProcessStartInfo();
            // A full path: Mono's shell execution looks a relative name up in the current
            // directory, not in WorkingDirectory, where the hook reads 位挂.txt.
            info.FileName = Path.Combine(GlobalMemory.AppLocationhook, this.hookFileName);
            info.WorkingDirectory = GlobalMemory.AppLocationhook;

            // Arguments are '|'-separated: the pid and the location type, plus left, top, right
            // and bottom outside debug mode, e.g. "4321|<type>|10|20|300|400".
            if (GlobalStatic.Ins.LocationDebug)
                info.Arguments = erpPid.ToString() + "|"
                   + GlobalStatic.Ins.LocationType;
            else
                info.Arguments = erpPid.ToString() + "|"
                   + GlobalStatic.Ins.LocationType + "|"
                   + GlobalStatic.Ins.LocationLeft.ToString() + "|"
                   + GlobalStatic.Ins.LocationTop.ToString() + "|"
                   + GlobalStatic.Ins.LocationRight.ToString() + "|"
                   + GlobalStatic.Ins.LocationBottom.ToString();

            // A null from Process.Start means no new process was started, and it counts as a
            // failure, as does an executable that is missing or cannot be started.
            try
            {
                return System.Diagnostics.Process.Start(info) != null;
            }
            catch
            {
                return false;
            }
        }

        public static int GetErpPid()
        {
            try
            {
                int erpPid = 0;
                if (File.Exists(GlobalStatic.Ins.LocationPosFilePath))
                {
                    // A path ending in "\Pos.EXE" gives "pos". With several instances, the first
                    // one listed is used. 0 means none was found or an error occurred.
                    string erpProcessName = new FileInfo(GlobalStatic.Ins.LocationPosFilePath).Name.ToLower();
                    if (erpProcessName.EndsWith(".exe"))
                    {
                        erpProcessName = erpProcessName.Substring(0, erpProcessName.Length - 4);
                    }

                    Process[] processes = Process.GetProcesses();
                    foreach (Process process in processes)
                    {
                        string processName = process.ProcessName.ToLower();
                        if (processName.EndsWith(".exe"))
                        {
                            processName = processName.Substring(0, processName.Length - 4);
                        }
                        if (processName == erpProcessName)
                        {
                            erpPid = process.Id;
                            break;
                        }
                    }
                }
                return erpPid;

            }
            catch
            {
                return 0;
            }
        }

        public event RecognizeHandle RecognizeEvent
        {
            add
            {
                // Lock-free add: if another thread swaps recHandle between the read and the
                // exchange, the loop retries so neither subscription is lost.
                RecognizeHandle oldHandler;
                RecognizeHandle targetHandler;
                do
                {
                    oldHandler = this.recHandle;
                    targetHandler = (RecognizeHandle)Delegate.Combine(oldHandler, value);
                }
                while (oldHandler != System.Threading.Interlocked.CompareExchange(ref this.recHandle, targetHandler, oldHandler));
            }

            remove
            {
                RecognizeHandle oldHandler;
                RecognizeHandle targetHandler;
                do
                {
                    oldHandler = this.recHandle;
                    targetHandler = (RecognizeHandle)Delegate.Remove(oldHandler, value);
                }
                while (oldHandler != System.Threading.Interlocked.CompareExchange(ref this.recHandle, targetHandler, oldHandler));
            }
        }

        public HelperLocationHook()
        {
            file = Path.Combine(GlobalMemory.AppLocationhook, "位挂.txt");
            hookFileName = "位挂.exe";
        }




        /// <summary>
        /// 停止线程
        /// </summary>
        public void StopService()
        {
            // The loops check Exit at least every 20 ms, so the 100 ms wait lets them leave. Only
            // threadMain is aborted; the order-window thread ends on Exit, or when StartService
            // replaces it.
            Exit = true;
            Thread.Sleep(100);
            if (threadMain != null)
            {
                try
                {
                    threadMain.Abort();
                }
                catch { }
                threadMain = null;
            }
            if (IsWork)
            {
                Thread.Sleep(100);
            }
            // The hook is killed after threadMain is gone, so the loop cannot relaunch it.
            KillHook();
            try
            {
                File.Delete(file);
            }
            catch { }
        }


    }
}
