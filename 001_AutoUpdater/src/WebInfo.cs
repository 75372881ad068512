using System;

namespace AutoUpdater
{
    /// <summary>
    /// 访问网址的结果
    /// </summary>
    public class WebInfo
    {
        /// <summary>
        /// 是否出错
        /// </summary>
        public bool iserror = false;

        /// <summary>
        /// 出错时的异常
        /// </summary>
        public Exception e = null;
    }
}
