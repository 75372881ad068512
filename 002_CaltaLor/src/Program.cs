/*
 * Starts the browser as a single instance. A second copy launched with an address forwards that
 * address to the running copy's main window and exits. The first copy reads its launch address,
 * applies any pending cache or cookie clear, starts the updater, boots the Chromium engine and
 * runs the main form. Clear requests made during a session are saved to the config at exit, and
 * the app restarts so that the next start performs them before the engine opens its cache.
 */
using CaltaLor.Global;
using CaltaLor.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xilium.CefGlue;

namespace CaltaLor
{
    static class Program
    {
        private const string DumpRequestDomain = "els.local";
        public static EventWaitHandle ProgramStarted;

        /// <summary>
        /// Handles exceptions thrown on the Windows Forms UI thread, which reach here because of
        /// the CatchException mode set in Main; if writing the log throws, that second exception is
        /// passed to the logger once more.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                LogUtil.Write(e.Exception);
            }
            catch (Exception exp)
            {
                LogUtil.Write(exp);
            }
        }

        /// <summary>
        /// Last-chance logger for exceptions on any thread; when ExceptionObject is not an
        /// Exception, the as-cast hands null to the logger.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                LogUtil.Write(e.ExceptionObject as Exception);
            }
            catch (Exception exp)
            {
                LogUtil.Write(exp);
            }
        }

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            #region 主进程
            bool createdNew;
            // createdNew is true only when this call created the named event, so false means
            // another instance already holds it.
            ProgramStarted = new EventWaitHandle(false, EventResetMode.AutoReset, "CaltaLorStartEvent", out createdNew);
            if (!createdNew) //已存在程序
            {
                // Arguments starting with "--" fall through, so such a process carries on to the
                // engine calls below instead of exiting here.
                if (args.Length == 0 || !args[0].StartsWith("--"))
                {
                    #region  如果是web url方式启动，需传递并结束此次进程
                    if (args.Length != 0)
                    {
                        // The address is read as the first copy reads it below.
                        string url = args[0];
                        if (url.ToLower().StartsWith("caltalor://"))
                        {
                            url = WebUtil.GetQueryParam(args[0], "url", ";");
                            if (string.IsNullOrEmpty(url))
                            {
                                url = args[0].Substring(13);
                            }
                        }
                        ApiUtil.COPYDATASTRUCT cds;
                        cds.dwData = new IntPtr(100);
                        cds.lpData = url;
                        // Byte length of the address in the system default encoding, plus one for
                        // a trailing terminator.
                        cds.cbData = System.Text.Encoding.Default.GetBytes(url).Length + 1;

                        // Every other process with this executable's name is sent the address
                        // through its main window handle.
                        Process[] arrayProcess = Process.GetProcesses();
                        for (int i = 0; i < arrayProcess.Length; i++)
                        {
                            if (arrayProcess[i].ProcessName == Process.GetCurrentProcess().ProcessName
                                && arrayProcess[i].Id != Process.GetCurrentProcess().Id)
                            {
                                ApiUtil.SendMessage(arrayProcess[i].MainWindowHandle, ApiUtil.WM_COPYDATA, 0, ref cds);
                            }
                        }
                    }
                    #endregion

                    // Signals the shared named event and exits without initializing anything.
                    ProgramStarted.Set();
                    return;
                }
            }
            #endregion

            #region 初始化应用程序
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            
            DateTimeUtil.MarkCurrentTime("系统启动");

            if (args != null)
            {
                if (args.Length == 1)
                {
                    if (!args[0].StartsWith("--"))
                    {
                        if (args[0].ToLower().StartsWith("caltalor://"))
                        {
                            SystemParam.LogonUrlTemp = WebUtil.GetQueryParam(args[0], "url", ";");
                            if (string.IsNullOrEmpty(SystemParam.LogonUrlTemp))
                            {
                                SystemParam.LogonUrlTemp = args[0].Substring(13);
                            }
                        }
                        else
                        {
                            SystemParam.LogonUrlTemp = args[0];
                        }
                        // Emptying args keeps the address off the command line that the engine
                        // parses below.
                        args = new string[0];
                    } 
                }
            }

            // Both flags are written by an earlier run at exit; each key is removed before the
            // clear so that a request runs only once, on this start, before the engine is
            // initialized.
            string clearCache = ConfigUtil.GetAppConfig("ClearCache");
            string clearCookie = ConfigUtil.GetAppConfig("ClearCookie");
            if (clearCache != null && clearCache.ToLower().Equals("true"))
            {
                ConfigUtil.RemoveAppConfig("ClearCache");
                FileUtil.ClearCache();
            }
            if (clearCookie != null && clearCookie.ToLower().Equals("true"))
            {
                ConfigUtil.RemoveAppConfig("ClearCookie");
                FileUtil.ClearCookie();
            }

            if (SystemParam.CheckUpdate)
            {
                // The updater starts only if its file sits next to the app and it is not already
                // running; a failed start is logged and startup continues.
                string autoupdateFile = Path.Combine(Application.StartupPath, "AutoUpdater.exe");
                if (System.IO.File.Exists(autoupdateFile))
                {
                    if(!SystemUtil.IsProcessStarted(autoupdateFile))
                    {
                        try
                        {
                            Process.Start(autoupdateFile);
                        }
                        catch (Exception exp)
                        {
                            LogUtil.Write(exp);
                        }
                    }                    
                }
            }

            //CefOsr
            CefRuntime.Load();
            // MultiThreadedMessageLoop gives the engine its own message thread, so Application.Run
            // below can own the UI thread.
            var settings = new CefSettings
            {
                SingleProcess = false,
                CachePath = SystemParam.CachePath,
                MultiThreadedMessageLoop = true,
                LogSeverity = CefLogSeverity.Disable,
                LogFile = "CaltaLor.log",
                WindowlessRenderingEnabled = true,
                NoSandbox = true,

                Locale = "zh-CN"
            };
            CefApp app = null;
            var cefMainArgs = new CefMainArgs(args);
            // ExecuteProcess returns -1 in the main browser process; any other value means this
            // run was an engine subprocess that has finished, so it exits.
            var exitCode = CefRuntime.ExecuteProcess(cefMainArgs, app, IntPtr.Zero);
            if (exitCode != -1) return;

            foreach (string arg in args)
            {
                if (arg.StartsWith("--type="))
                {
                    return;
                }
            }
            
            CefRuntime.Initialize(cefMainArgs, settings, app, IntPtr.Zero);

            #endregion
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            DateTimeUtil.MarkCurrentTime("运行主窗体");
            // Blocks until the main form closes; the engine is shut down only after that.
            Application.Run(new CaltaLor());

            //CefOsr            
            CefRuntime.Shutdown();

            // true.ToString() saves "True", which the lowercase check at startup matches; Restart
            // relaunches the app so the clear runs on the next start, after this copy has released
            // the named event so that the new copy does not take itself for a second copy.
            if (SystemContext.ClearCache || SystemContext.ClearCookie)
            {
                if (SystemContext.ClearCache)
                {
                    ConfigUtil.SetAppConfig("ClearCache", SystemContext.ClearCache.ToString());
                }
                if (SystemContext.ClearCookie)
                {
                    ConfigUtil.SetAppConfig("ClearCookie", SystemContext.ClearCookie.ToString());
                }
                ProgramStarted.Close();
                Application.Restart();
            }

        }
    }
}
