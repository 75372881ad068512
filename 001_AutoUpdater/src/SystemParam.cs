namespace AutoUpdater
{
    /// <summary>
    /// 系统参数
    /// </summary>
    public static class SystemParam
    {
        /// <summary>
        /// 是否用户主动检查更新（带参数启动）
        /// </summary>
        public static bool IsCheck = false;
    }
}
