/*
 * Time helpers: a log line stamped with local time to the millisecond, and a count of milliseconds
 * since the Unix epoch.
 */
using CaltaLor.Enum;
using CaltaLor.VO;
using System;

namespace CaltaLor.Utils
{
    public static class DateTimeUtil
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 在日志中记下标签和当前时间
        /// </summary>
        public static void MarkCurrentTime(string label)
        {
            LogUtil.Write(new LogInfo(label + "：" + DateTime.Now.ToString("HH:mm:ss.fff"), LogType.Information));
        }

        /// <summary>
        /// 自1970-01-01 UTC起的毫秒数
        /// </summary>
        public static long CurrentTimeMillis()
        {
            // UTC keeps time-zone changes out of the count, and the cast drops the fraction: 1.9
            // ms after the epoch gives 1.
            return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
        }
    }
}
