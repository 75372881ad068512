/*
 * Holds two in-memory flags that ask for cache and cookie clearing. Both are false at start, and
 * in this code only the main window's Tools menu sets them, always to true. Nothing here persists
 * them.
 */
namespace CaltaLor.Global
{
    /// <summary>
    /// 本次运行中的状态
    /// </summary>
    public static class SystemContext
    {
        private static bool clearCache = false;
        private static bool clearCookie = false;

        /// <summary>
        /// 退出后是否清除缓存
        /// </summary>
        public static bool ClearCache
        {
            get { return clearCache; }
            set { clearCache = value; }
        }

        /// <summary>
        /// 退出后是否清除Cookie
        /// </summary>
        public static bool ClearCookie
        {
            get { return clearCookie; }
            set { clearCookie = value; }
        }
    }
}
