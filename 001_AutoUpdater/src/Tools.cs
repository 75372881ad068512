/*
 * Static helpers for the updater: string trimming, file hashing and copying, web checks and
 * downloads, update-list comparison, process shutdown, self-replacement and ListView sorting.
 * CheckForUpdate is the hub. It loads the server and local lists, refills the shared runfilelist,
 * endfilelist and autoupdatefile fields, and remembers the server document in serverXmlDoc. It
 * then returns the files whose versions differ. CreateUpdateXmlFile depends on that remembered
 * document, so it must follow a CheckForUpdate that got past loading both files. CopyFile,
 * DownAutoUpdateFile, CheckForUpdate, CreateUpdateXmlFile and KillMeBat catch their own
 * exceptions, log them through LogUtil and return false or -1 instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace AutoUpdater
{
    /// <summary>
    /// 升级程序使用的工具方法
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// 升级完成后要运行的文件（完整路径）
        /// </summary>
        public static List<string> runfilelist = new List<string>();

        /// <summary>
        /// 升级前要结束的进程文件名
        /// </summary>
        public static List<string> endfilelist = new List<string>();

        /// <summary>
        /// 下载完成后是否自动更新
        /// </summary>
        public static bool autoupdatefile = false;

        /// <summary>
        /// 升级服务器地址
        /// </summary>
        public static string serverpaths = string.Empty;

        /// <summary>
        /// 最近一次检查升级时读取的服务端升级列表
        /// </summary>
        private static XmlDocument serverXmlDoc = null;

        #region 字符串处理

        /// <summary>
        /// 字符串是否为null或空，trimFirst为true时先去掉首尾空白
        /// </summary>
        public static bool IsNullOrEmpty(string str, bool trimFirst)
        {
            // A null string counts as empty whatever trimFirst is. For "  " the result is true
            // with trimFirst and false without it.
            if (str == null)
            {
                return true;
            }
            return (trimFirst ? str.Trim() : str).Length == 0;
        }

        /// <summary>
        /// 去掉首尾空白及末尾的\和/，null返回空字符串
        /// </summary>
        public static string HandleStr(string str)
        {
            if (str == null)
            {
                return string.Empty;
            }
            return str.Trim().TrimEnd('\\', '/');
        }

        #endregion

        #region 文件处理

        /// <summary>
        /// 获取文件的MD5（小写十六进制）
        /// </summary>
        public static string GetFileMD5(string fileName)
        {
            // File errors are not caught here and reach the caller. ComputeHash reads the whole
            // stream and returns 16 bytes, each written as two lowercase hex digits, so the result
            // always has 32 characters and a compared value must use the same case.
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(fileName))
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(fs))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 复制文件，目标目录不存在时创建，已存在的文件被覆盖；源文件不存在时返回false
        /// </summary>
        public static bool CopyFile(string sourceFile, string destFile)
        {
            try
            {
                // A missing source is reported as false without logging, unlike the failures in
                // the catch block.
                if (!File.Exists(sourceFile))
                {
                    return false;
                }
                string dir = Path.GetDirectoryName(destFile);
                // Creating the directory first lets files from nested list paths be copied into
                // folders that do not exist yet.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                if (File.Exists(destFile))
                {
                    // Clearing the attributes removes a read-only flag, which would otherwise make
                    // the overwriting File.Copy throw.
                    File.SetAttributes(destFile, FileAttributes.Normal);
                }
                File.Copy(sourceFile, destFile, true);
                return true;
            }
            catch (Exception ex)
            {
                // Every failure is logged and turned into false, so the caller only sees the bool.
                AutoUpdater.LogUtil.Write("复制文件" + sourceFile + "到" + destFile + "失败：" + ex.Message, AutoUpdater.LogType.Error);
                return false;
            }
        }

        #endregion

        #region 网络处理

        /// <summary>
        /// 检查网址是否可以访问
        /// </summary>
        public static WebInfo CheckUrl(string url)
        {
            WebInfo webinfo = new WebInfo();
            try
            {
                // Only the success of GetResponse is tested. A refused connection, a name lookup
                // failure or a non-success HTTP status all throw and end up in e. A URL whose
                // scheme is not handled by HttpWebRequest fails the cast and is reported the same
                // way.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // The response is disposed at once and its body is never read.
                using (WebResponse response = request.GetResponse())
                {
                }
            }
            catch (Exception ex)
            {
                webinfo.iserror = true;
                webinfo.e = ex;
            }
            return webinfo;
        }

        /// <summary>
        /// 下载服务端升级列表，保存为dir\UpdateList.xml
        /// </summary>
        public static bool DownAutoUpdateFile(string url, string dir)
        {
            try
            {
                // Normalizing dir first means "C:\temp\" and "C:\temp" both lead to
                // C:\temp\UpdateList.xml.
                dir = HandleStr(dir);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (WebClient wc = new WebClient())
                {
                    // DownloadFile overwrites an existing UpdateList.xml in dir. Any download
                    // error is logged and reported as false.
                    wc.DownloadFile(url, dir + "\\UpdateList.xml");
                }
                return true;
            }
            catch (Exception ex)
            {
                AutoUpdater.LogUtil.Write("下载服务端升级列表" + url + "失败：" + ex.Message, AutoUpdater.LogType.Error);
                return false;
            }
        }

        #endregion

        #region 升级列表处理

        /// <summary>
        /// 比较服务端和本地升级列表，需要更新的文件按{名称,版本,进度,路径,MD5}放入ht，键为0..n-1
        /// </summary>
        /// <returns>需要更新的文件数；0无更新；-1出错；-9本地列表没有文件项，只需重新生成本地列表</returns>
        public static int CheckForUpdate(string serverXmlFile, out Hashtable ht, string localXmlFile)
        {
            // ht is assigned before the try so the out parameter is set on every path. After a -1
            // it may still hold entries added before the error.
            ht = new Hashtable();
            try
            {
                XmlFiles serverXml = new XmlFiles(serverXmlFile);
                XmlFiles localXml = new XmlFiles(localXmlFile);
                // Kept for CreateUpdateXmlFile. It is stored before the -9 check so that case can
                // still rebuild the local list.
                serverXmlDoc = serverXml;

                // Both lists are replaced on each call, not appended to, so entries from an
                // earlier check disappear. Run-file names are resolved against the program
                // directory, and a name that is already an absolute path is kept as it is by
                // Path.Combine.
                runfilelist = new List<string>();
                foreach (XmlNode node in serverXml.SelectNodes("/AutoUpdater/Updater/RunFile"))
                {
                    if (!IsNullOrEmpty(node.InnerText, true))
                    {
                        runfilelist.Add(Path.Combine(Application.StartupPath, node.InnerText.Trim()));
                    }
                }
                endfilelist = new List<string>();
                foreach (XmlNode node in serverXml.SelectNodes("/AutoUpdater/Updater/EndFile"))
                {
                    if (!IsNullOrEmpty(node.InnerText, true))
                    {
                        // End-file names stay as written, because EndProcess uses only their file
                        // name without extension.
                        endfilelist.Add(node.InnerText.Trim());
                    }
                }
                XmlNode autoUpdate = serverXml.SelectSingleNode("/AutoUpdater/Updater/AutoUpdate");
                // Only the text "true", in any case and after trimming, enables automatic
                // updating. A missing node or any other text leaves it false.
                autoupdatefile = autoUpdate != null && autoUpdate.InnerText.Trim().ToLower() == "true";

                XmlNodeList localFiles = localXml.SelectNodes("/AutoUpdater/Files/File");
                // A local list without File entries cannot be compared, so -9 tells the caller to
                // rebuild it from the server list instead.
                if (localFiles.Count == 0)
                {
                    return -9;
                }
                foreach (XmlElement serverFile in serverXml.SelectNodes("/AutoUpdater/Files/File"))
                {
                    XmlElement localFile = null;
                    foreach (XmlElement file in localFiles)
                    {
                        // A local entry matches when both Path and Name agree, ignoring case. The
                        // first match is used.
                        if (string.Equals(file.GetAttribute("Path"), serverFile.GetAttribute("Path"), StringComparison.OrdinalIgnoreCase)
                            && string.Equals(file.GetAttribute("Name"), serverFile.GetAttribute("Name"), StringComparison.OrdinalIgnoreCase))
                        {
                            localFile = file;
                            break;
                        }
                    }
                    // Versions are compared as exact strings, so any difference counts, including
                    // an older server version or "1.0" against "1.00". Server files missing
                    // locally are added, and local files absent from the server are ignored.
                    // Example: server A 2, B 1 and local A 1, B 1 give ht {0: [A, 2, "", A's Path,
                    // A's MD5]} and a result of 1.
                    if (localFile == null || localFile.GetAttribute("Version") != serverFile.GetAttribute("Version"))
                    {
                        // Keys follow the server order because ht.Count is read before each Add.
                        // The third element is the progress slot, left empty here.
                        ht.Add(ht.Count, new string[] { serverFile.GetAttribute("Name"), serverFile.GetAttribute("Version"), "", serverFile.GetAttribute("Path"), serverFile.GetAttribute("MD5") });
                    }
                }
                return ht.Count;
            }
            catch (Exception ex)
            {
                // A missing or malformed list file ends here with -1.
                AutoUpdater.LogUtil.Write("检查升级出错：" + ex.Message, AutoUpdater.LogType.Error);
                return -1;
            }
        }

        /// <summary>
        /// 用检查升级时读取的服务端升级列表重新生成本地升级列表，保留本地的升级服务器地址
        /// </summary>
        public static bool CreateUpdateXmlFile(string localXmlFile)
        {
            try
            {
                XmlFiles localXml = new XmlFiles(localXmlFile);
                // Working on a clone leaves serverXmlDoc unchanged. If CheckForUpdate has not run,
                // serverXmlDoc is null, so Clone throws and the method returns false.
                XmlDocument newXml = (XmlDocument)serverXmlDoc.Clone();
                // The server list's own Url is replaced by the local one, so a rebuilt list still
                // points at the configured server. A missing Url node in either document throws
                // and the method returns false.
                newXml.SelectSingleNode("/AutoUpdater/Updater/Url").InnerText = localXml.SelectSingleNode("/AutoUpdater/Updater/Url").InnerText;
                // Saving over the file loaded above works because loading has already finished
                // reading it.
                newXml.Save(localXmlFile);
                return true;
            }
            catch (Exception ex)
            {
                AutoUpdater.LogUtil.Write("生成本地升级列表出错：" + ex.Message, AutoUpdater.LogType.Error);
                return false;
            }
        }

        #endregion

        #region 进程处理

        /// <summary>
        /// 结束以这些文件名运行的进程（不结束本进程）
        /// </summary>
        public static void EndProcess(List<string> filelist)
        {
            if (filelist == null)
            {
                return;
            }
            // The updater's own id is skipped so that listing its own name does not end this
            // process.
            int currentId = Process.GetCurrentProcess().Id;
            foreach (string file in filelist)
            {
                // GetProcessesByName expects a name without extension, so "App.exe" in the list
                // matches processes named App.
                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(file)))
                {
                    try
                    {
                        if (process.Id != currentId)
                        {
                            process.Kill();
                            // Up to 5 seconds per process are waited so the executable and its
                            // files are released before they are replaced. A failure for one
                            // process is logged and the rest are still tried.
                            process.WaitForExit(5000);
                        }
                    }
                    catch (Exception ex)
                    {
                        AutoUpdater.LogUtil.Write("结束进程" + file + "失败：" + ex.Message, AutoUpdater.LogType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// 生成并运行批处理：等本程序退出后用新文件替换本程序，可重新启动本程序，可删除批处理自身
        /// </summary>
        public static bool KillMeBat(string batFile, string oldExe, string newFile, bool restart, bool deleteBat)
        {
            try
            {
                StringBuilder bat = new StringBuilder();
                bat.AppendLine("@echo off");
                // The del is retried until the old executable is gone. While it is still running
                // the file is locked and del fails, so the loop only ends after that process
                // exits, and the caller has to exit after KillMeBat returns.
                bat.AppendLine(":loop");
                bat.AppendLine("del \"" + oldExe + "\"");
                bat.AppendLine("if exist \"" + oldExe + "\" goto loop");
                // move /y overwrites without a prompt and puts the new file under the old name.
                bat.AppendLine("move /y \"" + newFile + "\" \"" + oldExe + "\"");
                if (restart)
                {
                    // The empty quotes are the window title argument of start. Without them start
                    // would take the quoted path as the title.
                    bat.AppendLine("start \"\" \"" + oldExe + "\"");
                }
                if (deleteBat)
                {
                    // %0 is the batch file's own path, so the batch deletes itself as its last
                    // step.
                    bat.AppendLine("del %0");
                }
                // The batch is written in the system's default ANSI encoding.
                File.WriteAllText(batFile, bat.ToString(), Encoding.Default);

                ProcessStartInfo info = new ProcessStartInfo(batFile);
                info.WindowStyle = ProcessWindowStyle.Hidden;
                // Process.Start returns once the batch has started, so true means it was launched,
                // not that the replacement has finished.
                Process.Start(info);
                return true;
            }
            catch (Exception ex)
            {
                AutoUpdater.LogUtil.Write("生成自我更新批处理失败：" + ex.Message, AutoUpdater.LogType.Error);
                return false;
            }
        }

        #endregion

        #region 列表排序

        /// <summary>
        /// 按点击的列排序，再次点击同一列时反向排序
        /// </summary>
        public static void ListViewSort(ListView listView, ColumnClickEventArgs e)
        {
            ListViewColumnSorter sorter = listView.ListViewItemSorter as ListViewColumnSorter;
            // A new sorter is made when the list has none or the clicked column differs. Clicking
            // column 1 sorts it ascending and clicking it again sorts it descending. Clicking
            // column 2 then starts ascending on that column.
            if (sorter == null || sorter.Column != e.Column)
            {
                sorter = new ListViewColumnSorter();
                sorter.Column = e.Column;
                sorter.Order = SortOrder.Ascending;
                listView.ListViewItemSorter = sorter;
            }
            else
            {
                sorter.Order = sorter.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }
            // Sort is called explicitly because changing Order on the existing sorter does not
            // re-sort the items.
            listView.Sort();
        }

        private class ListViewColumnSorter : IComparer
        {
            public int Column;
            public SortOrder Order;

            public int Compare(object x, object y)
            {
                // Sub-item texts are compared as strings in the current culture, so numbers sort
                // by their text: "10" comes before "9".
                int result = string.Compare(((ListViewItem)x).SubItems[Column].Text, ((ListViewItem)y).SubItems[Column].Text, StringComparison.CurrentCulture);
                // Negating the result reverses the order for Descending.
                return Order == SortOrder.Descending ? -result : result;
            }
        }

        #endregion
    }
}
