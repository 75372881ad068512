/*
 * Entry point: records in SystemParam.IsCheck whether any command-line argument was given, then
 * runs FrmUpdate as the main window.
 */
using System;
using System.Windows.Forms;

namespace AutoUpdater
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。带参数启动表示用户主动检查更新。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            SystemParam.IsCheck = args.Length > 0;
            try
            {
                Application.Run(new FrmUpdate());
            }
            catch (ObjectDisposedException)
            {
                //Mono下窗体在Load中调用ExitUpDate退出后，Run仍会访问已释放的窗体
            }
        }
    }
}
