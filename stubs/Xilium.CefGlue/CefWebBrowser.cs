/*
 * 替身（stand-in）：浏览器控件的占位实现。它不渲染网页，只把要打开的地址显示为控件的文字。
 */
using System.Drawing;
using System.Windows.Forms;

namespace Xilium.CefGlue.WindowsForms
{
    public class CefWebBrowser : Control
    {
        private string startUrl;

        public CefWebBrowser()
        {
            Browser = new CefBrowser(this);
        }

        /// <summary>
        /// 浏览器启动时打开的地址
        /// </summary>
        public string StartUrl
        {
            get { return startUrl; }
            set
            {
                startUrl = value;
                // The real control opens this address once its browser is created. Here the
                // address is only copied into Text, which OnPaint draws and the tests read back.
                Text = value;
            }
        }

        public CefBrowser Browser { get; private set; }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor);
        }
    }
}

namespace Xilium.CefGlue
{
    public sealed class CefBrowser
    {
        private readonly CefFrame mainFrame;

        internal CefBrowser(Control control)
        {
            mainFrame = new CefFrame(control);
        }

        public CefFrame GetMainFrame()
        {
            return mainFrame;
        }
    }

    public sealed class CefFrame
    {
        private readonly Control control;

        internal CefFrame(Control control)
        {
            this.control = control;
        }

        /// <summary>
        /// 打开地址（替身：把地址显示在控件上）
        /// </summary>
        public void LoadUrl(string url)
        {
            // The real frame navigates to the address. This stub only sets the owning control's
            // Text, so a later LoadUrl replaces what StartUrl showed.
            control.Text = url;
        }
    }
}
