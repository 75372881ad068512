/*
 * Reports whether any process runs under the path's bare file name, so "dir\CaltaLor.exe" matches
 * processes named "CaltaLor".
 */
using System.Diagnostics;
using System.IO;

namespace CaltaLor.Utils
{
    public static class SystemUtil
    {
        /// <summary>
        /// 是否有以该文件名运行的进程
        /// </summary>
        public static bool IsProcessStarted(string path)
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)).Length > 0;
        }
    }
}
