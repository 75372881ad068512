/*
 * Main window: a CefGlue browser fills the form below a Tools menu and opens the address passed at
 * this launch, or the configured LogonUrl when none was passed. Another launch reaches this window
 * in two ways. Signalling Program.ProgramStarted brings the window to the front, and a WM_COPYDATA
 * message whose dwData is 100 makes the browser load the address it carries. The Tools menu only
 * records clear-cache and clear-cookie requests in SystemContext.
 */
using CaltaLor.Global;
using CaltaLor.Utils;
using System;
using System.Threading;
using System.Windows.Forms;
using Xilium.CefGlue.WindowsForms;

namespace CaltaLor
{
    /// <summary>
    /// 主窗体：浏览器打开启动地址，接收第二个实例转发来的地址
    /// </summary>
    public class CaltaLor
        : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuTools;
        private System.Windows.Forms.ToolStripMenuItem menuClearCache;
        private System.Windows.Forms.ToolStripMenuItem menuClearCookie;
        private CefWebBrowser browser;

        public CaltaLor()
        {
            InitializeComponent();
            // A null or empty LogonUrlTemp falls back to the configured address.
            browser.StartUrl = string.IsNullOrEmpty(SystemParam.LogonUrlTemp) ? SystemParam.LogonUrl : SystemParam.LogonUrlTemp;
            //再次启动的实例会置位ProgramStarted，此时把窗口显示到最前
            RegisteredWaitHandle started = ThreadPool.RegisterWaitForSingleObject(Program.ProgramStarted, (state, timedOut) => this.BeginInvoke(new MethodInvoker(ShowToFront)), null, -1, false);
            // The wait callback runs on a thread-pool thread, so it uses BeginInvoke to reach the
            // UI thread. With timeout -1 and executeOnlyOnce false it fires on every signal, so
            // the wait is unregistered when the form closes to stop calls on a closed window.
            this.FormClosed += (sender, e) => started.Unregister(null);
        }

        /// <summary>
        /// 把窗口显示到最前
        /// </summary>
        private void ShowToFront()
        {
            // A minimized window is restored before it is activated.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
            }
            this.Activate();
        }

        /// <summary>
        /// 处理第二个实例用WM_COPYDATA转发来的地址
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == ApiUtil.WM_COPYDATA)
            {
                ApiUtil.COPYDATASTRUCT cds = (ApiUtil.COPYDATASTRUCT)m.GetLParam(typeof(ApiUtil.COPYDATASTRUCT));
                // Only dwData 100 is acted on. Every message, including this one, still goes to
                // base.WndProc.
                if (cds.dwData.ToInt32() == 100)
                {
                    // lpData arrives as an ANSI string, as declared in COPYDATASTRUCT.
                    browser.Browser.GetMainFrame().LoadUrl(cds.lpData);
                    ShowToFront();
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// 请求清除缓存，退出时保存，重新启动后清除
        /// </summary>
        private void menuClearCache_Click(object sender, EventArgs e)
        {
            SystemContext.ClearCache = true;
            menuClearCache.Checked = true;
        }

        /// <summary>
        /// 请求清除Cookie，退出时保存，重新启动后清除
        /// </summary>
        private void menuClearCookie_Click(object sender, EventArgs e)
        {
            SystemContext.ClearCookie = true;
            menuClearCookie.Checked = true;
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuTools = new System.Windows.Forms.ToolStripMenuItem();
            this.menuClearCache = new System.Windows.Forms.ToolStripMenuItem();
            this.menuClearCookie = new System.Windows.Forms.ToolStripMenuItem();
            this.browser = new Xilium.CefGlue.WindowsForms.CefWebBrowser();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuTools});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(1024, 25);
            this.menuStrip.TabIndex = 0;
            // 
            // menuTools
            // 
            this.menuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuClearCache,
            this.menuClearCookie});
            this.menuTools.Name = "menuTools";
            this.menuTools.Size = new System.Drawing.Size(44, 21);
            this.menuTools.Text = "工具";
            // 
            // menuClearCache
            // 
            this.menuClearCache.Name = "menuClearCache";
            this.menuClearCache.Size = new System.Drawing.Size(180, 22);
            this.menuClearCache.Text = "重启后清除缓存";
            this.menuClearCache.Click += new System.EventHandler(this.menuClearCache_Click);
            // 
            // menuClearCookie
            // 
            this.menuClearCookie.Name = "menuClearCookie";
            this.menuClearCookie.Size = new System.Drawing.Size(180, 22);
            this.menuClearCookie.Text = "重启后清除Cookie";
            this.menuClearCookie.Click += new System.EventHandler(this.menuClearCookie_Click);
            // 
            // browser
            // 
            this.browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browser.Location = new System.Drawing.Point(0, 25);
            this.browser.Name = "browser";
            this.browser.Size = new System.Drawing.Size(1024, 743);
            this.browser.TabIndex = 1;
            // 
            // CaltaLor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 768);
            this.Controls.Add(this.browser);
            this.Controls.Add(this.menuStrip);
            this.Icon = global::CaltaLor.Properties.Resources.elsIcon;
            this.MainMenuStrip = this.menuStrip;
            this.Name = "CaltaLor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CaltaLor";
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
