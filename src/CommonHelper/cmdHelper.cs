using System;
using System.IO;

namespace CommonHelper
{
    public static class cmdHelper
    {
        /// <summary>
        /// 写入命令文件，成功返回true
        /// </summary>
        public static bool WriteCMDContent(string content, string path)
        {
            try
            {
                // Overwrites any existing file. A failure is logged and returned as false, never
                // thrown.
                File.WriteAllText(path, content);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log.Error("写入" + path + "失败", ex);
                return false;
            }
        }
    }
}
