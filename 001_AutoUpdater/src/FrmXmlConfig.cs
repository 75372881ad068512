/*
 * Dialog that writes the update server address typed by the user into the Url node of
 * UpdateList.xml in the program directory. OK saves and closes with DialogResult.OK, and Cancel
 * closes through the DialogResult.Cancel set on btnCancel in the designer code.
 */
using System;
using System.Windows.Forms;

namespace AutoUpdater
{
    /// <summary>
    /// 配置升级服务器地址窗口
    /// </summary>
    public class FrmXmlConfig
        : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.TextBox serverbox;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        public FrmXmlConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 确定：将升级服务器地址保存到本地升级配置文件
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            try
            {
                XmlFiles xmlfiles = new XmlFiles(Application.StartupPath + "\\UpdateList.xml");
                // HandleStr trims whitespace and trailing slashes before the address is saved. A
                // file without a Url node makes SelectSingleNode return null, which throws and
                // lands in the catch.
                xmlfiles.SelectSingleNode("/AutoUpdater/Updater/Url").InnerText = Tools.HandleStr(serverbox.Text);
                xmlfiles.Save(Application.StartupPath + "\\UpdateList.xml");
                // Setting DialogResult closes the modal dialog.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // On failure the dialog stays open, so the address can be corrected and saved
                // again.
                AutoUpdater.LogUtil.Write("保存升级服务器地址失败：" + ex.Message, AutoUpdater.LogType.Error);
                MessageBox.Show("保存升级服务器地址失败：" + ex.Message, "系统提示！", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblServer = new System.Windows.Forms.Label();
            this.serverbox = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblServer
            // 
            this.lblServer.AutoSize = true;
            this.lblServer.Location = new System.Drawing.Point(12, 18);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new System.Drawing.Size(95, 12);
            this.lblServer.TabIndex = 0;
            this.lblServer.Text = "升级服务器地址：";
            // 
            // serverbox
            // 
            this.serverbox.Location = new System.Drawing.Point(113, 14);
            this.serverbox.Name = "serverbox";
            this.serverbox.Size = new System.Drawing.Size(260, 21);
            this.serverbox.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(207, 48);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 24);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "确定";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(293, 48);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "取消";
            // 
            // FrmXmlConfig
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(385, 84);
            this.Controls.Add(this.lblServer);
            this.Controls.Add(this.serverbox);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmXmlConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "配置升级服务器";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
