/*
 * Polls a window for a money amount and raises RecognizeEvent with it, while a second thread keeps
 * an external OCR executable running. StartService sets the working directory and starts both
 * threads. They share the bStop flag, which StopService sets, or which the checker sets itself
 * when the executable is missing, and either way both loops end. The reader tries at most once per
 * GlobalStatic.Ins.OCRMillSecond. StopService aborts both threads and kills each process whose
 * name contains DYOCRNEW.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CommonHelper;
using System.Threading;
using GlobalParams;
using M_Model;
using Hulu;

namespace RecognizeMoney
{
    public class HelperOCRNew3_4 : IMoney
    {

        /// <summary>
        /// Shared stop flag read by both loops; once true, each loop exits at its next check.
        /// </summary>
        private bool bStop = false;
        /// <summary>
        /// Only tells StopService whether to pause before aborting; nothing here sets it back to
        /// false.
        /// </summary>
        private bool bStarted = false;

        private Thread thdRun, thdCheck;

        private RecognizeHandle _RecognizeEvent;

        /// <summary>
        ///识别到金额事件
        /// </summary>
        public event RecognizeHandle RecognizeEvent
        {
            add
            {
                // Lock-free add: combine the handler with a snapshot and publish it only if no
                // other thread changed the field meanwhile, otherwise retry with the newer value.
                RecognizeHandle original, current = _RecognizeEvent;
                do
                {
                    original = current;
                    RecognizeHandle updated = (RecognizeHandle)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _RecognizeEvent, updated, original);
                }
                while (current != original);
            }
            remove
            {
                RecognizeHandle original, current = _RecognizeEvent;
                do
                {
                    original = current;
                    // Same compare-and-swap retry as add, but with Delegate.Remove.
                    RecognizeHandle updated = (RecognizeHandle)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref _RecognizeEvent, updated, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public void StartService()
        {
            int StartTime = Environment.TickCount;
            bStarted = true;
            bStop = false;
            SetWorkDirectory();
            thdRun = new Thread(
                    delegate()
                    {
                        while (!bStop)
                        {
                            // Throttle: with OCRMillSecond at 200, the loop sleeps in 2 ms steps
                            // until 200 ms have passed since the last attempt.
                            if ((Environment.TickCount - StartTime) < GlobalStatic.Ins.OCRMillSecond)
                            {
                                System.Threading.Thread.Sleep(2);
                                continue;
                            }
                            // The interval restarts before the handler and window checks, so a
                            // missing handler or window is also rechecked only once per interval.
                            StartTime = Environment.TickCount;
                            if (_RecognizeEvent == null) continue;
                            try
                            {
                                IntPtr hwnd = WinAPI.FindWindow(null, "D11311");
                                if (hwnd == IntPtr.Zero) continue;
                                List<IntPtr> wndLst = WinAPI.EnumChildWindows(hwnd);
                                string MoneyStr = "";
                                if (wndLst != null && wndLst.Count > 0)
                                {
                                    // Only the first child window's text is read; empty or
                                    // whitespace text raises no event.
                                    MoneyStr = WinAPI.GetWindowText(wndLst[0]);
                                }
                                //计算处理金额
                                if (!string.IsNullOrWhiteSpace(MoneyStr))
                                {
                                    // The instance itself is passed as the second argument; any
                                    // exception in lookup, conversion or the handlers is swallowed
                                    // so polling continues.
                                    _RecognizeEvent(MoneyStr.ToDecimal(decimal.Zero), this);
                                }
                            }
                            catch { }
                        }
                    });
            thdRun.Priority = ThreadPriority.Highest;
            thdRun.Start();

            thdCheck = new Thread(new ThreadStart(delegate()
            {
                FileInfo fi = new FileInfo(GlobalMemory.AppStartPath + "DYOCRNEW.exe");
                while (!bStop)
                {
                    // A missing executable stops both loops, because the reader also watches
                    // bStop, and is logged once.
                    if (!fi.Exists)
                    {
                        bStop = true;
                        LogHelper.Log.Info("未找到OCR程序");
                        return;
                    }
                    // While a process with the executable's name minus extension is running,
                    // recheck every 500 ms.
                    if (ProcessHelper.ProcessIsExist(Path.GetFileNameWithoutExtension(fi.FullName)))
                    {
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    // Otherwise start it hidden from its own directory, release the handle without
                    // waiting on it, and pause 5 s so the new process can appear before the next
                    // check.
                    Process ocrProcess = new Process();
                    ocrProcess.StartInfo = new ProcessStartInfo()
                    {
                        FileName = fi.Name,
                        WorkingDirectory = fi.DirectoryName,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = false,
                    };
                    ocrProcess.Start();
                    ocrProcess.Dispose();
                    System.Threading.Thread.Sleep(5000);
                }
            }
            ));
            thdCheck.Priority = ThreadPriority.Highest;
            thdCheck.Start();
        }

        /// <summary>
        /// Changes the current directory for the whole process, not just this class.
        /// </summary>
        private static void SetWorkDirectory()
        {
            //OCR程序目录
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public void StopService()
        {
            bStop = true;
            if (bStarted)    //等待结束
            {
                // Gives both loops 100 ms to notice bStop before their threads are aborted.
                Thread.Sleep(100);
            }

            try
            {
                //清理线程
                if (thdCheck != null)
                {
                    thdCheck.Abort();
                    // Clearing the fields lets a later StartService create fresh threads.
                    thdCheck = null;
                }
                if (thdRun != null)
                {
                    thdRun.Abort();
                    thdRun = null;
                }
                //清理自身启动的进程
                foreach (Process p in Process.GetProcesses())
                {
                    // Matching is by name substring, so any running process whose name contains
                    // DYOCRNEW is killed, not only one this class started; a failed Kill is
                    // ignored and every Process object is disposed.
                    if (p.StartInfo != null && p.ProcessName.Contains("DYOCRNEW"))
                    {
                        //杀掉进程
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {
                        }
                    }
                    p.Dispose();
                }
            }
            catch
            {
            }
        }
    }
}
