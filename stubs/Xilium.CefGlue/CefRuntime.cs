/*
 * 替身（stand-in）：本机没有可用的 Chromium 引擎库，这里只提供 CaltaLor 调用的成员，名称与真实库一致，
 * 使程序代码不加改动即可编译运行。它不加载引擎，也不启动子进程。
 */
using System;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Load here does nothing, whereas the real CefRuntime.Load loads the native CEF library.
    /// </summary>
    public static class CefRuntime
    {
        /// <summary>
        /// 加载引擎（替身：无引擎可加载）
        /// </summary>
        public static void Load()
        {
        }

        /// <summary>
        /// 执行引擎子进程；返回-1表示本进程是浏览器主进程
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
        {
            // Always -1 here. The real call also returns -1 in the browser process, but with a
            // subprocess's arguments it runs that subprocess and returns its exit code.
            return -1;
        }

        /// <summary>
        /// Initialize and Shutdown are empty in this stub and ignore their arguments; the real ones
        /// start and stop the engine.
        /// </summary>
        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
        }

        public static void Shutdown()
        {
        }
    }

    public sealed class CefSettings
    {
        public bool SingleProcess { get; set; }
        public string CachePath { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public CefLogSeverity LogSeverity { get; set; }
        public string LogFile { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool NoSandbox { get; set; }
        public string Locale { get; set; }
    }

    public enum CefLogSeverity
    {
        Disable
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
        }
    }

    public abstract class CefApp
    {
    }
}
