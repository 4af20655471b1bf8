using System.Diagnostics;
using System.Linq;

namespace CommonHelper
{
    public static class ProcessHelper
    {
        /// <summary>
        /// 进程是否存在，名称不分大小写，忽略.exe
        /// </summary>
        public static bool ProcessIsExist(string name)
        {
            // Both names are lowercased and lose one trailing ".exe", so "Pos.EXE" matches a
            // process named "pos". A null name throws.
            string wanted = WithoutExe(name);
            return Process.GetProcesses().Any(p => WithoutExe(p.ProcessName) == wanted);
        }

        static string WithoutExe(string name)
        {
            name = name.ToLower();
            return name.EndsWith(".exe") ? name.Substring(0, name.Length - 4) : name;
        }

        /// <summary>
        /// 启动文件并等待其结束
        /// </summary>
        public static void StartProcessWaitForExit(string path, string caller)
        {
            LogHelper.Log.Info(caller + "启动" + path);
            using (Process process = Process.Start(path))
            {
                // Process.Start can return null when no new process is started; nothing is waited
                // on then.
                process?.WaitForExit();
            }
        }
    }
}
