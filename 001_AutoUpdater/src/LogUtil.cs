/*
 * Appends one line per call to AutoUpdater.log in the application base directory, creating the
 * file if needed: local time, type and message, separated by tabs.
 */
using System;
using System.IO;

namespace AutoUpdater
{
    /// <summary>
    /// 日志工具，日志写在程序目录下的AutoUpdater.log
    /// </summary>
    public static class LogUtil
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 追加一行带时间和类型的日志
        /// </summary>
        public static void Write(string message, LogType type)
        {
            // The lock keeps lines from concurrent threads of this process from interleaving. File
            // errors are not caught and reach the caller, including the catch blocks in Tools.
            lock (locker)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoUpdater.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + type.ToString() + "\t" + message + Environment.NewLine);
            }
        }
    }
}
