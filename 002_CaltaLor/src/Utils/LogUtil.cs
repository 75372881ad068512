/*
 * Appends entries to Log.txt in the application base directory, with a lock so concurrent writers
 * in this process do not interleave. The text written is exactly LogInfo.ToString(), and this
 * class adds no timestamp or line break of its own.
 */
using CaltaLor.Enum;
using CaltaLor.VO;
using System;
using System.IO;

namespace CaltaLor.Utils
{
    /// <summary>
    /// 日志工具，日志写在程序目录下的Log.txt
    /// </summary>
    public static class LogUtil
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 记录异常，异常为null时记为未知异常
        /// </summary>
        public static void Write(Exception ex)
        {
            // ex.ToString() includes the exception type, message and stack trace.
            Write(new LogInfo(ex == null ? "未知异常" : ex.ToString(), LogType.Error));
        }

        public static void Write(LogInfo logInfo)
        {
            lock (locker)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt"), logInfo.ToString());
            }
        }
    }
}
