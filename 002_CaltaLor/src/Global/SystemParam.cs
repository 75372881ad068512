/*
 * Every getter except LogonUrlTemp reads the config file anew through ConfigUtil on each access,
 * so nothing is cached and values saved by SetAppConfig are seen at once. LogonUrlTemp lives only
 * in memory for this run.
 */
using CaltaLor.Utils;
using System;
using System.IO;
using System.Windows.Forms;

namespace CaltaLor.Global
{
    /// <summary>
    /// 系统参数，除启动地址外都读自配置文件的appSettings
    /// </summary>
    public static class SystemParam
    {
        private static string logonUrlTemp;

        /// <summary>
        /// 本次启动传入的地址
        /// </summary>
        public static string LogonUrlTemp
        {
            get { return logonUrlTemp; }
            set { logonUrlTemp = value; }
        }

        /// <summary>
        /// 默认打开的地址
        /// </summary>
        public static string LogonUrl
        {
            // Null when the key is missing.
            get { return ConfigUtil.GetAppConfig("LogonUrl"); }
        }

        /// <summary>
        /// 浏览器缓存目录，相对路径在程序目录下
        /// </summary>
        public static string CachePath
        {
            // Path.Combine keeps an absolute configured path as it is and places a relative one
            // under the program directory. A missing key gives null, and Path.Combine then throws
            // ArgumentNullException.
            get { return Path.Combine(Application.StartupPath, ConfigUtil.GetAppConfig("CachePath")); }
        }

        /// <summary>
        /// 启动时是否运行升级程序
        /// </summary>
        public static bool CheckUpdate
        {
            // Only "true", in any case, enables it. A missing key compares against null and gives
            // false.
            get { return "true".Equals(ConfigUtil.GetAppConfig("CheckUpdate"), StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// 获取访问令牌的地址
        /// </summary>
        public static string TokenUrl
        {
            get { return ConfigUtil.GetAppConfig("TokenUrl"); }
        }

        /// <summary>
        /// ELS帐号
        /// </summary>
        public static string ElsAccount
        {
            get { return ConfigUtil.GetAppConfig("ElsAccount"); }
        }
    }
}
