/*
 * Downloads changed files from an update server into a DownloadFiles folder under the startup
 * path, then installs them over the application folder. FrmUpdate_Load finds the local
 * UpdateList.xml and the server directory, asking through FrmXmlConfig when none is stored. It
 * then fetches the server's UpdateList.xml, lets Tools.CheckForUpdate compare the two, and fills
 * lvUpdateList with one row per file. DownUpdateFile fetches each row's file with resume support
 * and MD5 checking, after which btnFinish_Click runs CopyFiles, rebuilds the local list, starts
 * Tools.runfilelist and deletes the download folder. The path fields set in FrmUpdate_Load are
 * read by every later step, and the list rows carry state between steps: column 0 holds the file
 * name, 2 the status text, 3 the relative folder and 4 the expected MD5.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace AutoUpdater
{
    /// <summary>
    /// FrmUpdate 的摘要说明。
    /// </summary>
    public class FrmUpdate
        : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the count returned by Tools.CheckForUpdate in FrmUpdate_Load; btnFinish_Click only
        /// copies, runs and cleans up when it is above zero.
        /// </summary>
        private int availableUpdate = 0; //可执行的升级程序个数
        private System.Threading.Thread threadDown = null; //下载线程
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button btnFinish;
		private ProgressBar pbDownFile;
		private ListView lvUpdateList;
		private System.Windows.Forms.ColumnHeader chFileName;
        private System.Windows.Forms.ColumnHeader chVersion;
        private System.Windows.Forms.ColumnHeader chProgress;
        private System.Windows.Forms.ColumnHeader chPath;
        private System.Windows.Forms.ColumnHeader chMD5;
        private Label lblInfo;

        /// <summary>
        /// localXmlFile first holds the startup path and is then extended to that path plus
        /// \UpdateList.xml; localXmlDir keeps the startup folder that updated files are copied
        /// into.
        /// </summary>
        private string localXmlFile = string.Empty;
        private string localXmlDir = string.Empty;
        /// <summary>
        /// serverXmlDir is the server base address, either read from the local list or typed into
        /// FrmXmlConfig, and decoded by DESUtil when it does not start with http; serverXmlFile is
        /// that address plus /UpdateList.xml.
        /// </summary>
        private string serverXmlFile = string.Empty;
        private string serverXmlDir = string.Empty;
        /// <summary>
        /// tempdir is StartupPath\DownloadFiles, where files wait between download and copy;
        /// appname is the file name of the running executable, which CopyFiles compares against to
        /// detect a self-update.
        /// </summary>
        private string tempdir = string.Empty;
        private string appname = string.Empty;
        /// <summary>
        /// 系统临时目录（主要用来放自我删除的批处理文件）
        /// </summary>
        private string systemtemp = string.Empty;

        /// <summary>
        /// Only builds the controls; the update work starts from the Load event wired in
        /// InitializeComponent.
        /// </summary>
        public FrmUpdate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        private void ExitUpDate()
        {
            // Neither ExitThread nor Exit ends the process at once, so every caller returns on its
            // own right after calling this method.
            if (threadDown != null)
            {
                threadDown.Abort(); //退出下载线程
            }
            threadDown = null;
    
            // The window is minimized so it drops from view while the message loop winds down.
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;

            System.Windows.Forms.Application.ExitThread();
            System.Windows.Forms.Application.Exit(); //退出升级程序
        }

        /// <summary>
        /// 更新或者关闭退出按钮点击
        /// </summary>
        private void btnFinish_Click(object sender, System.EventArgs e)
        {
            // The buttons are disabled and DoEvents paints the wait label before the copy starts,
            // because the copy runs on the UI thread and would otherwise leave the window frozen.
            try
            {
                this.btnFinish.Enabled = false;
                this.btnCancel.Enabled = false;
                lblInfo.Visible = true;
                lblInfo.Text = "更新程序中，请稍后...";
                Application.DoEvents();

                // With nothing to update, the method skips straight to the closing steps and
                // exits.
                if (this.availableUpdate > 0)
                {
                    //将下载来的文件复制到本目录                    
                    if (!CopyFiles(tempdir, localXmlDir))
                    {
                        // A failed copy stops here, so the local list is not rebuilt, nothing is
                        // started and the download folder is kept; the finally block re-enables
                        // only the cancel button.
                        AutoUpdater.LogUtil.Write("将临时目录" + tempdir + "中的更新文件，复制到" + localXmlDir + "文件夹失败！", AutoUpdater.LogType.Error);
                        MessageBox.Show("将临时目录" + tempdir + "中的更新文件，复制到" + localXmlDir + "文件夹失败！", "系统提示！", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        return;
                    }

                    //重新生成本地文件
                    if (!Tools.CreateUpdateXmlFile(localXmlFile))
                    {
                        // A failure to rebuild the local list is only reported; the method still
                        // goes on to run files and delete the download folder.
                        AutoUpdater.LogUtil.Write("重新生成本地xml文件失败！", AutoUpdater.LogType.Error);
                        MessageBox.Show("重新生成本地xml文件失败！", "系统提示！", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    }
                    else
                    {
                        AutoUpdater.LogUtil.Write("重新生成本地xml文件成功！", AutoUpdater.LogType.Information);
                    }

                    MessageBox.Show("更新完毕！", "系统提示");

                    // Each entry of Tools.runfilelist that is non-blank and exists on disk is
                    // started with Process.Start; an error on one entry is logged and shown, and
                    // the loop moves on to the next.
                    if (Tools.runfilelist != null && Tools.runfilelist.Count > 0)
                    {
                        for (int i = 0; i < Tools.runfilelist.Count; i++)
                        {
                            try
                            {
                                if (Tools.IsNullOrEmpty(Tools.runfilelist[i], true))
                                {
                                    continue;
                                }
                                if (File.Exists(Tools.runfilelist[i]))
                                {
                                    Process.Start(Tools.runfilelist[i]);
                                }
                            }
                            catch (Exception ex)
                            {
                                AutoUpdater.LogUtil.Write("运行【" + Tools.runfilelist[i] + "】文件出错误：" + ex.Message.ToString(), AutoUpdater.LogType.Error);
                                MessageBox.Show("运行文件出错：" + ex.Message.ToString(), "系统提示！", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                            }
                        }
                    }

                    //删除下载目录
                    if (!Tools.IsNullOrEmpty(this.tempdir, true) && System.IO.Directory.Exists(this.tempdir))
                    {
                        // Deletes the download folder recursively, so the next run's
                        // DownUpdateFile finds no finished or partial files to reuse.
                        System.IO.Directory.Delete(tempdir, true);
                    }
                }

                btnCancel.Text = "关闭";
                lblInfo.Text = "升级完毕！";
                lblInfo.Visible = true;
                Application.DoEvents();
                AutoUpdater.LogUtil.Write("升级完毕！", AutoUpdater.LogType.Information);
                // Reached both after a successful install and when there was nothing to install.
                this.ExitUpDate();
            }
            catch (Exception ex)
            {
                AutoUpdater.LogUtil.Write("退出程序过程中发生错误：" + ex.Message.ToString(), AutoUpdater.LogType.Error);
                MessageBox.Show("退出程序过程中发生错误：" + ex.Message.ToString(), "系统提示！", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
            finally
            {
                // Runs on every path, including the early return after a copy failure, so the user
                // can still leave through the cancel button while the update button stays
                // disabled.
                this.btnCancel.Enabled = true;
            }
        }

        /// <summary>
        /// 弹出保存服务器参数窗口，返回是否配置成功
        /// </summary>
        public bool InitXml()
        {
            // The dialog is modal. Any result other than OK, or a blank address in its control
            // named serverbox, ends the updater and returns false, and FrmUpdate_Load then returns
            // at once. The dialog is disposed in the finally block whichever way the method
            // leaves.
            FrmXmlConfig frmXml = null;
            try
            {
                frmXml = new FrmXmlConfig();
                if (frmXml.ShowDialog(this) != DialogResult.OK)
                {
                    MessageBox.Show("未配置升级服务器地址，程序无法完成自动升级操作，单击确定自动退出升级程序！", "系统提示！", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ExitUpDate();
                    return false;
                }
                serverXmlDir = Tools.HandleStr(frmXml.Controls["serverbox"].Text);
                if (Tools.IsNullOrEmpty(serverXmlDir, true))
                {
                    MessageBox.Show("服务器升级地址为空，程序无法完成自动升级操作，单击确定自动退出升级程序！", "系统提示！", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ExitUpDate();
                    return false;
                }
                serverXmlDir = serverXmlDir.Trim();
                // FrmUpdate_Load sets serverXmlFile again after its own processing of
                // serverXmlDir.
                serverXmlFile = serverXmlDir + "/UpdateList.xml";
                return true;
            }
            finally
            {
                if (frmXml != null)
                {
                    frmXml.Close();
                    frmXml.Dispose();
                    frmXml = null;
                }
            }
        }

        /// <summary>
        /// 按钮
        /// </summary>
        private void InvalidateControl()
        {
            // Shows and enables both buttons; DownUpdateFile calls this from its outer finally
            // block, so the user gets the controls back however the download ends.
            this.btnCancel.Visible = true;
			this.btnCancel.Enabled = true;
			this.btnFinish.Visible = true;
			this.btnFinish.Enabled = true;
        }

        /// <summary>
        /// 操作ui界面下载
        /// </summary>
        private bool DownUpdateFile()
        {
            // When called off the UI thread, the call is re-posted with BeginInvoke, and EndInvoke
            // blocks until it finishes and passes back its bool result. All real work below
            // therefore runs on the UI thread, with DoEvents keeping the window repainting.
            if (this.InvokeRequired)
            {
                DownloadDelegate meth = new DownloadDelegate(DownUpdateFile);
                IAsyncResult iar = this.BeginInvoke(meth);
                return (bool)(this.EndInvoke(iar));
            }
            else
            {
                WebClient wc = null;
                //保存文件的路径
                string FilePath = null;
                string WebFilePath = null;

                string LocalFile = "";
                System.Net.HttpWebRequest httpReq = null;

                WebResponse httpRes = null;

                Stream resStream = null;

                StreamReader sr = null;

                Byte[] mbuff = null;

                long fileSize = 0;

                long fileTotalSize = 0;

                int bytesRead = 0;

                //当前下载进度1为单位
                int progress = 0;

                FileStream fs = null;

                string md5 = null;
                //重试下载文件次数
                int reloadtimes = 0;
                // Two levels of cleanup are used: each row has its own try/catch/finally that
                // releases the request and streams, and this outer finally restores the progress
                // bar, buttons and cursor whatever happens.
                try
                {
                    //隐藏操作按钮 
                    btnFinish.Enabled = false;
                    btnFinish.Visible = false;

                    //必须存在下载地址和升级列表
                    if (this.lvUpdateList.Items.Count < 1)
                    {
                        return false;
                    }

                    // Like the empty-list case above, a blank download folder returns false; such
                    // early returns still run the outer finally but skip the automatic install at
                    // the end.
                    if (Tools.IsNullOrEmpty(tempdir, true))
                    {
                        return false;
                    }

                    this.Cursor = System.Windows.Forms.Cursors.WaitCursor; //设置鼠标为等待状态

                    #region 通过网站下载

                    wc = new WebClient();

                    pbDownFile.Visible = true;

                    for (int i = 0; i < this.lvUpdateList.Items.Count; i++)
                    {

                        // Rows without enough subitems, or with a blank name, folder or row text,
                        // are skipped silently and keep their current status text.
                        try
                        {
                            //获取下载文件路径
                            if (this.lvUpdateList.Items[i].SubItems.Count < 4)
                            {
                                continue;
                            }
                            if (Tools.IsNullOrEmpty(this.lvUpdateList.Items[i].SubItems[0].Text, true))
                            {
                                continue;
                            }
                            FilePath = lvUpdateList.Items[i].SubItems[3].Text;
                            if (Tools.IsNullOrEmpty(FilePath, true))
                            {
                                continue;
                            }

                            // Builds the relative path from column 3 and the row text, always with
                            // a leading backslash. For folder bin and file a.dll, with
                            // Tools.HandleStr leaving them unchanged, it becomes \bin\a.dll. That
                            // path is appended to the server address, with every backslash turned
                            // into a slash, and to the download folder.
                            FilePath = Tools.HandleStr(FilePath) + "\\";
                            //获取下载文件名称
                            if (Tools.IsNullOrEmpty(lvUpdateList.Items[i].Text, true))
                            {
                                continue;
                            }
                            FilePath += Tools.HandleStr(lvUpdateList.Items[i].Text.Trim());

                            if (!FilePath.StartsWith("\\"))
                            {
                                FilePath = "\\" + FilePath;
                            }
                            //在服务器相应文件路径

                            WebFilePath = Tools.HandleStr(serverXmlDir) + FilePath;
                            WebFilePath = WebFilePath.Replace("\\", "/");
                            //获取下载文件本次要保存的位置，在设置的临时文件夹下

                            LocalFile = Tools.HandleStr(tempdir) + FilePath;
                            if (Tools.IsNullOrEmpty(LocalFile, true))
                            {
                                continue;
                            }

                            // A file already in the download folder whose MD5 matches column 4, or
                            // whose hash comes back empty, counts as done and is not fetched
                            // again; a file with a different hash falls through to the resume
                            // logic below.
                            if (File.Exists(LocalFile))
                            {
                                md5 = Tools.GetFileMD5(LocalFile);
                                if (Tools.IsNullOrEmpty(md5, true) || md5.Trim().ToLower() == lvUpdateList.Items[i].SubItems[4].Text.Trim().ToLower())
                                {
                                    lvUpdateList.Items[i].SubItems[2].Text = "下载完成，等待替换";
                                    AutoUpdater.LogUtil.Write("文件已下载：" + WebFilePath, AutoUpdater.LogType.Information);
                                    continue;
                                }
                            }

                            if (!Directory.Exists(System.IO.Path.GetDirectoryName(LocalFile)))
                            {
                                //创建文件夹
                                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LocalFile));
                            }
                            // The folder is checked again after creating it; if it still does not
                            // exist, the row is skipped instead of failing in the FileStream
                            // constructor.
                            if (!Directory.Exists(System.IO.Path.GetDirectoryName(LocalFile)))
                            {
                                continue;
                            }

                            //就地下载
                            AutoUpdater.LogUtil.Write("开始下载文件：" + WebFilePath, AutoUpdater.LogType.Information);
                            lvUpdateList.Items[i].SubItems[2].Text = "开始下载文件...";
                            // Releases whatever the previous row left open before a new request is
                            // made. The same release sequence runs after the read loop and in both
                            // finally blocks, and each one nulls the variable so a second release
                            // is skipped.
                            if (fs != null)
                            {
                                fs.Close();
                                fs.Dispose();
                            }
                            fs = null;
                            if (sr != null)
                            {
                                sr.Close();
                                sr.Dispose();
                            }
                            sr = null;
                            if (resStream != null)
                            {
                                resStream.Close();
                                resStream.Dispose();
                            }
                            resStream = null;
                            if (httpRes != null)
                            {
                                httpRes.Close();
                            }
                            httpRes = null;
                            if (httpReq != null)
                            {
                                httpReq.Abort();
                            }
                            httpReq = null;
                            httpReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(WebFilePath);
                            if (httpReq == null)
                            {
                                continue;
                            }

                            // This first request asks for the range from byte 0 to learn the full
                            // length and whether the server answers with a Content-Range header; a
                            // negative ContentLength, meaning the size is unknown, skips the row.
                            httpReq.AddRange(0);
                            httpRes = httpReq.GetResponse();
                            if (httpRes == null)
                            {
                                continue;
                            }

                            fileTotalSize = httpRes.ContentLength;
                            if (fileTotalSize < 0)
                            {
                                continue;
                            }
                            //如果本地已有文件，则检查文件本地大小
                            if (File.Exists(LocalFile))
                            {
                                // An existing partial file is kept only if it is no longer than
                                // the remote file and the server sent Content-Range. Otherwise its
                                // attributes are reset to Normal so a read-only file can be
                                // deleted, and it is recreated empty. OpenWrite starts at position
                                // 0, so the kept branch seeks forward by the current length to
                                // append.
                                fs = File.OpenWrite(LocalFile);
                                fileSize = fs.Length;
                                if (fileSize > fileTotalSize || httpRes.Headers["Content-Range"] == null)
                                {
                                    //如果文件现有大小大于要下载的文件，或者服务器不支持Range模式
                                    fs.Close();
                                    fs.Dispose();
                                    File.SetAttributes(LocalFile, FileAttributes.Normal);
                                    File.Delete(LocalFile);
                                    //删除旧文件，重新建立空文件
                                    fs = new FileStream(LocalFile, FileMode.Create);
                                    fileSize = 0;
                                }
                                else
                                {
                                    //否则从现有大小处继续下载
                                    fs.Seek(fileSize, SeekOrigin.Current);
                                }
                            }
                            else
                            {
                                fs = new FileStream(LocalFile, FileMode.Create);
                                fileSize = 0;
                            }
                            this.lvUpdateList.EnsureVisible(i);
                            // For a resumed file, a second request is sent starting at the current
                            // length, so only the missing bytes arrive. fileTotalSize keeps the
                            // full length from the first response, so progress stays in percent of
                            // the whole file.
                            if (fileSize > 0)
                            {
                                httpReq.Abort();
                                httpReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(WebFilePath);
                                if (httpReq == null)
                                {
                                    continue;
                                }


                                httpReq.AddRange(fileSize);
                                httpRes = httpReq.GetResponse();
                            }
                            // Sets the starting value: with 300 of 1200 bytes already present the
                            // bar starts at 25, and a zero-length remote file shows 100 straight
                            // away.
                            pbDownFile.Value = fileTotalSize > 0 ? (int)(fileSize * 100 / fileTotalSize) : 100;
                            pbDownFile.Maximum = 100;

                            resStream = httpRes.GetResponseStream();
                            if (resStream == null)
                            {
                                continue;
                            }

                            sr = new System.IO.StreamReader(resStream);
                            if (sr == null)
                            {
                                continue;
                            }

                            // Reads 1 KB at a time. Each chunk is written, the percent is
                            // recomputed (600 of 1200 bytes gives 50) and shown in both the bar
                            // and the status column, and DoEvents lets the window repaint between
                            // chunks.
                            mbuff = new Byte[1024];

                            bytesRead = resStream.Read(mbuff, 0, mbuff.Length);
                            while (bytesRead > 0)
                            {
                                fs.Write(mbuff, 0, bytesRead);
                                fileSize = fileSize + bytesRead;
                                progress = Convert.ToInt32(fileSize * 100 / fileTotalSize);
                                pbDownFile.Value = progress;
                                lvUpdateList.Items[i].SubItems[2].Text = progress.ToString() + "%";
                                System.Windows.Forms.Application.DoEvents();
                                bytesRead = resStream.Read(mbuff, 0, mbuff.Length);
                            }
                            if (fs != null)
                            {
                                fs.Close();
                                fs.Dispose();
                            }
                            fs = null;
                            if (sr != null)
                            {
                                sr.Close();
                                sr.Dispose();
                            }
                            sr = null;
                            if (resStream != null)
                            {
                                resStream.Close();
                                resStream.Dispose();
                            }
                            resStream = null;
                            if (httpRes != null)
                            {
                                httpRes.Close();
                            }
                            httpRes = null;
                            if (httpReq != null)
                            {
                                httpReq.Abort();
                            }
                            httpReq = null;

                            AutoUpdater.LogUtil.Write("下载文件完毕", AutoUpdater.LogType.Information);

                            // The downloaded UpdateList.xml is not hash-checked; every other file
                            // must match the MD5 in column 4.
                            if (FilePath.Trim().ToLower() != "\\updatelist.xml")
                            {
                                md5 = Tools.GetFileMD5(LocalFile);
                                if (Tools.IsNullOrEmpty(md5, true) || md5.Trim().ToLower() != lvUpdateList.Items[i].SubItems[4].Text.Trim().ToLower())
                                {
                                    File.SetAttributes(LocalFile, FileAttributes.Normal);
                                    File.Delete(LocalFile);//删除文件
                                    // On a mismatch the file is deleted. While fewer than three
                                    // retries have been made, i is decremented so the loop's i++
                                    // lands on the same row again, giving at most four downloads
                                    // of one file. After that the row shows 校验失败 and the whole
                                    // download returns false. reloadtimes is reset after each
                                    // verified file.
                                    if (reloadtimes < 3)//重试3次
                                    {
                                        i--;
                                        reloadtimes++;
                                        AutoUpdater.LogUtil.Write("文件校验失败，重新下载：" + WebFilePath, AutoUpdater.LogType.Information);
                                        continue;//下载当前文件
                                    }
                                    else
                                    {
                                        lvUpdateList.Items[i].SubItems[2].Text = "校验失败";
                                        AutoUpdater.LogUtil.Write("文件校验失败，终止下载：" + WebFilePath, AutoUpdater.LogType.Information);
                                        reloadtimes = 0;
                                        return false;
                                    }

                                }
                                else
                                {
                                    reloadtimes = 0;
                                    lvUpdateList.Items[i].SubItems[2].Text = "下载完成，等待替换";
                                    AutoUpdater.LogUtil.Write("文件校验通过", AutoUpdater.LogType.Information);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception while handling a row marks it 下载失败, logs the message
                            // and stack trace, and ends the whole download with false, so the rows
                            // after it are not attempted.
                            lvUpdateList.Items[i].SubItems[2].Text = "下载失败";
                            AutoUpdater.LogUtil.Write("下载" + WebFilePath + "到本地临时目录" + LocalFile + "过程中发生错误：" + ex.Message.ToString(), AutoUpdater.LogType.Error);
                            AutoUpdater.LogUtil.Write("位置：" + ex.StackTrace, AutoUpdater.LogType.Error);
                            return false;
                        }
                        finally
                        {
                            if (fs != null)
                            {
                                fs.Close();
                                fs.Dispose();
                            }
                            fs = null;
                            if (sr != null)
                            {
                                sr.Close();
                                sr.Dispose();
                            }
                            sr = null;
                            if (resStream != null)
                            {
                                resStream.Close();
                                resStream.Dispose();
                            }
                            resStream = null;
                            if (httpRes != null)
                            {
                                httpRes.Close();
                            }
                            httpRes = null;
                            if (httpReq != null)
                            {
                                httpReq.Abort();
                            }
                            httpReq = null;
                        }
                    }

                    #endregion
                }
                finally
                {
                    // Runs on every exit from the try, including early returns and exceptions, so
                    // the progress bar is hidden, the buttons come back and the wait cursor is
                    // cleared.
                    pbDownFile.Visible = false; //隐藏进度显示条
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                    fs = null;
                    if (sr != null)
                    {
                        sr.Close();
                        sr.Dispose();
                    }
                    sr = null;
                    if (resStream != null)
                    {
                        resStream.Close();
                        resStream.Dispose();
                    }
                    resStream = null;
                    if (httpRes != null)
                    {
                        httpRes.Close();
                    }
                    httpRes = null;
                    if (httpReq != null)
                    {
                        httpReq.Abort();
                    }
                    httpReq = null;
                    if (wc != null)
                    {
                        wc.Dispose();
                    }
                    wc = null;
                    mbuff = null;

                    //显示导航按钮
                    this.InvalidateControl();
                    this.Cursor = System.Windows.Forms.Cursors.Default; //恢复鼠标
                }

                // Reached only when the loop finished without returning. With Tools.autoupdatefile
                // set, the install runs at once without the user pressing the button; the null
                // sender and arguments are not read by btnFinish_Click.
                if (Tools.autoupdatefile)
                {
                    btnFinish_Click(null, null);
                }
            }
            // Also returned when every row was skipped, so true does not mean any file was
            // downloaded.
            return true;
        }

		#region "复制文件处理 模块 "

		/// <param name="sourcedir">源文件目录,程序将把源文件目录下的文件复制到目的文件目录,必须为绝对路径</param>
		/// <param name="descdir">目的文件目录，必须为绝对路径</param>
		public bool CopyFiles(string sourcedir, string descdir)
		{
            // Copies each listed file from the download folder into the application folder, first
            // passing the installed copy's path and a matching path under StartupPath\BackupFiles
            // to Tools.CopyFile as a backup. Both folders are checked and created if missing, and
            // a missing folder returns false before any row is touched. Tools.EndProcess then
            // receives Tools.endfilelist, and the rows are handled one by one. An error in one row
            // is shown, marks it 更新失败 and makes the result false, but the other rows still run.
            string sourcefilename = null;
            string descfilename = null;
            string descfile = null;
            string backupfile = null;
            string backuppath = System.Windows.Forms.Application.StartupPath + "\\BackupFiles";
            string filepath = null;
            bool result = true;
			try
			{
				sourcedir = Tools.HandleStr(sourcedir);
				if(!Directory.Exists(sourcedir))
				{
                    return false;
				}
				sourcedir = sourcedir.Trim();                
				if(Tools.IsNullOrEmpty(descdir, true))
				{
                    return false;
				}
				descdir = descdir.Trim();
                descdir = Tools.HandleStr(descdir);
				if(!Directory.Exists(descdir))
				{
					//创建目录
					Directory.CreateDirectory(descdir);
				}
                				
				if(!Directory.Exists(descdir))
				{
                    return false;
				}

                if (!System.IO.Directory.Exists(backuppath))
                {
                    System.IO.Directory.CreateDirectory(backuppath);
                }

                if (!System.IO.Directory.Exists(backuppath))
                {
                    return false;
                }

                //结束要更新的文件
                Tools.EndProcess(Tools.endfilelist);
                
				for(int i = 0; i < lvUpdateList.Items.Count; i++)
				{
                    //来源文件
                    try
                    {
                        // The row's folder and name are appended directly to the source folder,
                        // then normalized by GetFullPath before the name and extension are taken.
                        filepath = sourcedir + lvUpdateList.Items[i].SubItems[3].Text + lvUpdateList.Items[i].Text;
                        if (Tools.IsNullOrEmpty(filepath, true))
                        {
                            continue;
                        }

                        filepath = System.IO.Path.GetFullPath(filepath).Trim();
                        sourcefilename = System.IO.Path.GetFileName(filepath).Trim();
                        string ext = System.IO.Path.GetExtension(filepath).ToLower();

                        // A file named patch.exe, in any letter case, is not copied but run with
                        // /S /D= followed by the startup path. The method waits for it to exit
                        // before the next row and still marks the row 更新完毕 afterwards.
                        if (sourcefilename.ToLower() == "patch.exe")
                        {
                            Process patchProcess = new Process();
                            patchProcess.StartInfo.FileName = filepath;
                            patchProcess.StartInfo.Arguments = "/S /D=" + System.Windows.Forms.Application.StartupPath;
                            patchProcess.Start();
                            patchProcess.WaitForExit();                            
                        }
                        else
                        {

                            // Destination and backup paths are made by replacing the full
                            // source-folder prefix with the full destination or backup folder, so
                            // \bin\a.dll under DownloadFiles maps to the same relative place under
                            // each.
                            descfilename = filepath.Trim().Replace(System.IO.Path.GetFullPath(sourcedir).Trim(), System.IO.Path.GetFullPath(descdir).Trim());
                            descfile = descfilename.Trim();
                            descfilename = Tools.HandleStr(System.IO.Path.GetDirectoryName(descfilename));

                            backupfile = filepath.Trim().Replace(System.IO.Path.GetFullPath(sourcedir).Trim(), System.IO.Path.GetFullPath(backuppath).Trim());

                            //复制本地文件到备份目录
                            Tools.CopyFile(descfile, backupfile);



                            // The local UpdateList.xml is not copied here; btnFinish_Click
                            // rebuilds it with Tools.CreateUpdateXmlFile after this method
                            // succeeds. The backup call above has already run for it, and its row
                            // keeps its status.
                            if (descfile.Trim().ToLower() == this.localXmlFile.Trim().ToLower())
                            {
                                continue;
                            }

                            if (Tools.IsNullOrEmpty(sourcefilename, true) || Tools.IsNullOrEmpty(descfilename, true) || Tools.IsNullOrEmpty(descfile, true))
                            {
                                continue;
                            }

                            if (!Directory.Exists(descfilename))
                            {
                                //创建目录
                                Directory.CreateDirectory(descfilename);
                            }

                            // If the target folder cannot be created, the whole method returns
                            // false, not just this row, and later rows are not processed.
                            if (!Directory.Exists(descfilename))
                            {
                                return false;
                            }

                            // For a self-update, when the target is this running executable
                            // (localXmlDir plus appname), the new file is copied beside it under
                            // the name without its extension, so Updater.exe becomes Updater.
                            // Tools.KillMeBat then writes selfkill.bat into systemtemp with the
                            // old and new paths.
                            if (System.IO.Path.GetFullPath(descfile).Trim().ToLower() == System.IO.Path.GetFullPath((Tools.HandleStr(localXmlDir) + "\\" + this.appname).Trim().ToLower()))
                            {
                                //自我更新                    

                                descfile = System.IO.Path.GetFileNameWithoutExtension((Tools.HandleStr(localXmlDir) + "\\" + this.appname));
                                if (Tools.IsNullOrEmpty(descfile, true))
                                {
                                    continue;
                                }

                                descfile = Tools.HandleStr(localXmlDir) + "\\" + descfile;

                                Tools.CopyFile(filepath, descfile);

                                //生成自我删除并重启的批处理文件
                                if (!Tools.KillMeBat(Tools.HandleStr(systemtemp) + "\\selfkill.bat", Tools.HandleStr(localXmlDir) + "\\" + this.appname, descfile, true, true))
                                {
                                    // If the batch file cannot be written, the row is skipped and
                                    // keeps its previous status.
                                    continue;
                                }

                            }
                            else
                            {
                                Tools.CopyFile(filepath, descfile);
                            }

                        }
                        // Reached after a patch run, a self-update copy or a normal copy; DoEvents
                        // shows the new status at once.
                        lvUpdateList.Items[i].SubItems[2].Text = "更新完毕";
                        AutoUpdater.LogUtil.Write("更新【" + descfile + "】文件成功", AutoUpdater.LogType.Information);
                        Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        lvUpdateList.Items[i].SubItems[2].Text = "更新失败";
                        AutoUpdater.LogUtil.Write("复制文件过程中发生错误：" + ex.Message.ToString(), AutoUpdater.LogType.Error);
                        MessageBox.Show("复制文件过程中发生错误：" + ex.Message.ToString(), "系统提示！", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        result = false;
                    }
				}
				// result stays true unless a row threw; rows skipped by continue do not make it
				// false.
				return result;
			}
			finally
			{
                sourcefilename = null;
                descfilename = null;
                descfile = null;
			}
		}
		#endregion

        /// <summary>
        /// Clicking a column header passes the list and the event to Tools.ListViewSort.
        /// </summary>
        private void lvUpdateList_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            Tools.ListViewSort(lvUpdateList, e);
        }

        /// <summary>
        /// 窗体关闭事件
        /// </summary>
        private void FrmUpdate_FormClosing(object sender, FormClosingEventArgs e)
		{
			
		}

        /// <summary>
        /// 关闭按钮
        /// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
            //结束进程
            ExitUpDate();
		}

        /// <summary>
        /// 程序启动自动下载服务器端更新文件
        /// </summary>
        private void FrmUpdate_Load(object sender, System.EventArgs e)
        {
            // Sets up every path field, finds the server address, downloads and compares the
            // update lists, fills lvUpdateList and downloads the files before asking whether to
            // install. Every failure is logged and ends the updater through ExitUpDate.
            XmlFiles xmlfiles = null;
            Hashtable ht = null;
            WebInfo webinfo;
            string[] updateList = null;

            int i = 0;
            try
            {

                // appname is used later by CopyFiles to notice that the updater itself is in the
                // list.
                appname = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                if (Tools.IsNullOrEmpty(appname, true))
                {
                    AutoUpdater.LogUtil.Write("获取应用程序名称失败！", AutoUpdater.LogType.Error);
                    ExitUpDate();
                    return;
                }
                appname = appname.Trim();
                //获得临时目录路径
                tempdir = System.Windows.Forms.Application.StartupPath + "\\DownloadFiles";

                if (Tools.IsNullOrEmpty(tempdir, true))
                {
                    AutoUpdater.LogUtil.Write("获取临时目录路径失败！", AutoUpdater.LogType.Error);
                    ExitUpDate();
                    return;
                }
                // systemtemp is the same DownloadFiles folder, so the selfkill.bat written during
                // a self-update goes there.
                systemtemp = Tools.HandleStr(tempdir);
                //创建临时目录
                if (!System.IO.Directory.Exists(systemtemp))
                {
                    System.IO.Directory.CreateDirectory(systemtemp);
                }

                //获得应用程序启动路径
                localXmlFile = System.Windows.Forms.Application.StartupPath;
                if (Tools.IsNullOrEmpty(localXmlFile, true))
                {
                    AutoUpdater.LogUtil.Write("获取应用程序启动路径失败！", AutoUpdater.LogType.Error);
                    ExitUpDate();
                    return;
                }
                if (!System.IO.Directory.Exists(localXmlFile))
                {
                    AutoUpdater.LogUtil.Write("获取应用程序启动路径不存在！程序获取到的应用程序启动路径为：" + localXmlFile, AutoUpdater.LogType.Error);
                    ExitUpDate();
                    return;
                }
                // localXmlDir keeps the startup folder before localXmlFile is extended to the file
                // path; the local list must already exist or the updater exits.
                localXmlDir = Tools.HandleStr(localXmlFile);

                //读取本地升级配置文件中的升级服务器端路径
                localXmlFile = Tools.HandleStr(localXmlFile) + "\\UpdateList.xml";

                if (!System.IO.File.Exists(localXmlFile))
                {
                    AutoUpdater.LogUtil.Write("本地配置文件不存在", AutoUpdater.LogType.Error);
                    ExitUpDate();
                    return;
                }
                try
                {
                    xmlfiles = new XmlFiles(localXmlFile);
                    // An empty Url value opens FrmXmlConfig through InitXml. Any error while
                    // reading the file is caught by the inner catch, which logs it and ends the
                    // updater.
                    if(Tools.IsNullOrEmpty(xmlfiles.SelectSingleNode("/AutoUpdater/Updater/Url").InnerText, true))
                    {
                        //未配置升级服务器地址，弹出配置窗口
                        if (!InitXml())
                        {
                            return;
                        }
                    }
                    else
                    {
                        serverXmlDir = xmlfiles.SelectSingleNode("/AutoUpdater/Updater/Url").InnerText.Trim();
                    }
                    // An address that does not start with http, in any letter case, is replaced by
                    // the output of DESUtil.Decode; this also applies to an address typed into
                    // FrmXmlConfig.
                    if (!serverXmlDir.ToLower().StartsWith("http"))
                    {
                        serverXmlDir = DESUtil.Decode(serverXmlDir);
                    }
                }
                catch(Exception ex)
                {
                    AutoUpdater.LogUtil.Write("解析本地升级配置文件出错，错误信息是：" + ex.Message, AutoUpdater.LogType.Error);
                    ExitUpDate();
                    return;
                }
                serverXmlDir = Tools.HandleStr(serverXmlDir);

                Tools.serverpaths = serverXmlDir;

                serverXmlFile = serverXmlDir + "/UpdateList.xml";
                //判断是升级服务器地址否存在，地址是否可用
                webinfo = Tools.CheckUrl(serverXmlFile);
                // Tools.CheckUrl is asked about the server's UpdateList.xml; an error result is
                // logged with its exception message and ends the updater.
                if(webinfo.iserror)
                {
                    AutoUpdater.LogUtil.Write("您配置的服务器升级地址无效，远程服务器返回的错误信息为：" + webinfo.e.Message.ToString(), AutoUpdater.LogType.Error);
                    ExitUpDate();
                    return;
                }


                //下载服务端升级配置文件到临时目录
                if(!Tools.DownAutoUpdateFile(serverXmlFile, tempdir))
                {
                    // The server list is downloaded into the download folder, where
                    // Tools.CheckForUpdate reads it as DownloadFiles\UpdateList.xml.
                    AutoUpdater.LogUtil.Write("下载服务端更新文件失败，升级被迫取消！", AutoUpdater.LogType.Information);
                    ExitUpDate();
                    return;
                }

                //检查升级
                availableUpdate = Tools.CheckForUpdate(Tools.HandleStr(tempdir) + "\\UpdateList.xml", out ht, localXmlFile);
                // Results -9, -1 and 0 each end the updater. On -9 the local list is rebuilt
                // first, and on 0 a message is also shown when SystemParam.IsCheck is set. Other
                // values fall through to the check below, which ends the updater for anything not
                // positive.
                switch (availableUpdate)
                {
                    case -9:
                        //生成本地文件，以临时文件同名
                        if (!Tools.CreateUpdateXmlFile(localXmlFile))
                        {
                            AutoUpdater.LogUtil.Write("重新生成本地xml文件失败！", AutoUpdater.LogType.Error);
                        }
                        else
                        {
                            AutoUpdater.LogUtil.Write("重新生成本地xml文件成功！", AutoUpdater.LogType.Information);
                        }
                        ExitUpDate();
                        return;
                    case -1:
                        AutoUpdater.LogUtil.Write("升级过程中发生错误，无法继续完成升级操作！", AutoUpdater.LogType.Information);
                        ExitUpDate();
                        return;
                    case 0:
                        AutoUpdater.LogUtil.Write("没有需要更新的文件", AutoUpdater.LogType.Information);
                        if (SystemParam.IsCheck)
                        {
                            MessageBox.Show("当前版本已是最新！", "系统提示");
                        }
                        ExitUpDate();
                        return;
                    default:
                        break;
                }
                if (availableUpdate > 0)
                {
                    AutoUpdater.LogUtil.Write("共有[" + availableUpdate.ToString() + "]个文件需要更新", AutoUpdater.LogType.Information);
                }
                else
                {
                    AutoUpdater.LogUtil.Write("没有需要更新的文件", AutoUpdater.LogType.Information);
                    ExitUpDate();
                    return;
                }


                //加载升级列表到UI
                if (ht == null)
                {
                    AutoUpdater.LogUtil.Write("共有" + availableUpdate.ToString() + "个文件需要更新，但升级列表为空，无法继续完成升级操作！", AutoUpdater.LogType.Information);
                    ExitUpDate();
                    return;
                }

                // BeginUpdate suspends list redrawing; the matching EndUpdate sits in the finally
                // block, so it runs on every exit path.
                lvUpdateList.BeginUpdate();

                lvUpdateList.Items.Clear();

                // ht is read by the integer keys 0 to Count-1. Each string array becomes one row
                // with the column order used by DownUpdateFile and CopyFiles; a missing key yields
                // null and is skipped.
                for(i = 0; i < ht.Count; i++)
                {
                    updateList = (string[])ht[i];
                    if(updateList != null)
                    {
                        lvUpdateList.Items.Add(new ListViewItem (updateList));
                    }
                }

                if (lvUpdateList.Items.Count > 0)
                {
                    lvUpdateList.EnsureVisible(0);
                }

                //启动下载
                if (availableUpdate > 0)
                {
                    // Files are downloaded before the user is asked, and a failed download ends
                    // the updater. Answering No exits with the files left in DownloadFiles, where
                    // a later run's MD5 check can reuse them. Answering Yes leaves the form open
                    // with the update button enabled.
                    if (!DownUpdateFile())
                    {
                        ExitUpDate();
                        return;
                    }
                    if (MessageBox.Show("发现新的程序版本，是否立即更新？", "系统提示", MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        ExitUpDate();
                    }
                }
            }
            catch (Exception ex)
            {
                AutoUpdater.LogUtil.Write("程序启动初始化过程中发生错误，错误的详细描述信息为：" + ex.Message.ToString(), AutoUpdater.LogType.Error);
                ExitUpDate();
                return;
            }
            finally
            {
                // On every path, the finally block drops references and clears the comparison
                // table.
                if (xmlfiles != null)
                {
                    xmlfiles = null;
                }
                if (ht != null)
                {
                    ht.Clear();
                }
                ht = null;
                updateList = null;
                lvUpdateList.EndUpdate();
                if (threadDown != null)
                {
                    threadDown = null;
                }
            }

        }


		#region 释放资源

		/// <summary>
		/// The components container is disposed only when called with disposing set, not from a
		/// finalizer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

        /// <summary>
        /// Its signature matches DownUpdateFile so that method can re-post itself to the UI thread
        /// with BeginInvoke.
        /// </summary>
        private delegate bool DownloadDelegate();

        #region Windows Form Designer generated code
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmUpdate));
            this.btnCancel = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnFinish = new System.Windows.Forms.Button();
            this.pbDownFile = new System.Windows.Forms.ProgressBar();
            this.lvUpdateList = new System.Windows.Forms.ListView();
            this.chFileName = new System.Windows.Forms.ColumnHeader();
            this.chVersion = new System.Windows.Forms.ColumnHeader();
            this.chProgress = new System.Windows.Forms.ColumnHeader();
            this.chPath = new System.Windows.Forms.ColumnHeader();
            this.chMD5 = new System.Windows.Forms.ColumnHeader();
            this.lblInfo = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(453, 255);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "取消";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(5, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(96, 240);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // btnFinish
            // 
            this.btnFinish.Location = new System.Drawing.Point(367, 255);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(80, 24);
            this.btnFinish.TabIndex = 8;
            this.btnFinish.Text = "更新";
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // pbDownFile
            // 
            this.pbDownFile.Location = new System.Drawing.Point(5, 255);
            this.pbDownFile.Name = "pbDownFile";
            this.pbDownFile.Size = new System.Drawing.Size(356, 24);
            this.pbDownFile.TabIndex = 11;
            this.pbDownFile.Visible = false;
            // 
            // lvUpdateList
            // 
            this.lvUpdateList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chFileName,
            this.chVersion,
            this.chProgress,
            this.chPath,
            this.chMD5});
            this.lvUpdateList.FullRowSelect = true;
            this.lvUpdateList.GridLines = true;
            this.lvUpdateList.Location = new System.Drawing.Point(107, 5);
            this.lvUpdateList.Name = "lvUpdateList";
            this.lvUpdateList.Size = new System.Drawing.Size(426, 240);
            this.lvUpdateList.TabIndex = 12;
            this.lvUpdateList.UseCompatibleStateImageBehavior = false;
            this.lvUpdateList.View = System.Windows.Forms.View.Details;
            this.lvUpdateList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvUpdateList_ColumnClick);
            // 
            // chFileName
            // 
            this.chFileName.Text = "组件名";
            this.chFileName.Width = 150;
            // 
            // chVersion
            // 
            this.chVersion.Text = "版本号";
            this.chVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.chVersion.Width = 80;
            // 
            // chProgress
            // 
            this.chProgress.Text = "更新进度";
            this.chProgress.Width = 180;
            // 
            // chPath
            // 
            this.chPath.Width = 0;
            // 
            // chMD5
            // 
            this.chMD5.Width = 0;
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblInfo.ForeColor = System.Drawing.Color.Blue;
            this.lblInfo.Location = new System.Drawing.Point(12, 261);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(0, 14);
            this.lblInfo.TabIndex = 13;
            this.lblInfo.Visible = false;
            // 
            // FrmUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(540, 289);
            this.ControlBox = false;
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lvUpdateList);
            this.Controls.Add(this.pbDownFile);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnFinish);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = System.Windows.Forms.ImeMode.Close;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "自动更新程序";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmUpdate_FormClosing);
            this.Load += new System.EventHandler(this.FrmUpdate_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

	}
}
