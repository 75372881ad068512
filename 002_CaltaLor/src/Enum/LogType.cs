namespace CaltaLor.Enum
{
    /// <summary>
    /// 日志类型
    /// </summary>
    public enum LogType
    {
        Unknown,
        Information,
        Error
    }
}
