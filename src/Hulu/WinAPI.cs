using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Hulu
{
    /// <summary>
    /// user32 窗口函数
    /// </summary>
    public static class WinAPI
    {
        /// <summary>
        /// The callback delegate must stay alive for the whole native call. The synchronous use in
        /// EnumChildWindows(IntPtr) ensures that.
        /// </summary>
        delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Nonzero when hWnd identifies an existing window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int IsWindow(IntPtr hWnd);

        /// <summary>
        /// 所有子窗口，包括子窗口的子窗口
        /// </summary>
        public static List<IntPtr> EnumChildWindows(IntPtr parent)
        {
            List<IntPtr> children = new List<IntPtr>();
            // Returning true continues the enumeration. The callback runs before the call returns,
            // so the list is complete afterwards.
            EnumChildWindows(parent, (hwnd, lParam) => { children.Add(hwnd); return true; }, IntPtr.Zero);
            return children;
        }

        public static string GetWindowText(IntPtr hwnd)
        {
            // nMaxCount includes the terminating null, so titles longer than 1023 characters are
            // cut.
            StringBuilder text = new StringBuilder(1024);
            GetWindowText(hwnd, text, text.Capacity);
            return text.ToString();
        }
    }
}
