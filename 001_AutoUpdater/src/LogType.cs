namespace AutoUpdater
{
    /// <summary>
    /// 日志类型
    /// </summary>
    public enum LogType
    {
        Information,
        Error
    }
}
