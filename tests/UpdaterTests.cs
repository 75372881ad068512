/*
 * Checks the AutoUpdater program and its Tools helpers against a local update server that serves
 * the update-server folder beside the test binaries. The constructor removes files left by earlier
 * runs. Each test writes a local UpdateList.xml pointing at the server and runs the updater in a
 * child process through UiDriver with scripted answers to its windows. It then checks the printed
 * windows, the log, the installed and backup files, and the rewritten local list. The assembly
 * attribute runs every test in sequence, since they share these files.
 */
using AutoUpdater;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class UpdaterTests
    {
        private static readonly string AppDir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string StandIn = Path.Combine(AppDir, "update-server");
        private static readonly string LocalList = Path.Combine(AppDir, "UpdateList.xml");
        /// <summary>
        /// Two files at version 1.0.0 with empty MD5 values, one at the root and one under \docs\.
        /// As the tests below show, the server offers 1.0.1 for both.
        /// </summary>
        private const string OldFiles = "<File Name=\"readme.txt\" Version=\"1.0.0\" Path=\"\\\" MD5=\"\"/><File Name=\"help.txt\" Version=\"1.0.0\" Path=\"\\docs\\\" MD5=\"\"/>";

        public UpdaterTests()
        {
            // Folders go before the File.Delete calls, because one test turns "docs" into a file,
            // and deleting a folder with File.Delete would throw.
            foreach (string dir in new[] { "DownloadFiles", "BackupFiles", "docs" }.Select(d => Path.Combine(AppDir, d)).Where(Directory.Exists))
            {
                Directory.Delete(dir, true);
            }
            File.Delete(Path.Combine(AppDir, "docs"));
            File.Delete(Path.Combine(AppDir, "readme.txt"));
            File.Delete(Path.Combine(AppDir, "AutoUpdater.log"));
        }

        /// <summary>
        /// 提供更新服务器替身的文件；升级后要运行的文件换成不存在的文件，测试中不启动浏览器
        /// </summary>
        internal static TestServer StandInServer(Func<string, byte[], byte[]> change = null)
        {
            return TestServer.Files(StandIn, (path, data) =>
            {
                if (path == "/UpdateList.xml")
                {
                    // Renames the run file in the served list so that an updater which finishes
                    // doesn't launch the browser. change can then alter any served file based on
                    // its path.
                    data = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(data).Replace("<RunFile>CaltaLor.exe", "<RunFile>Missing.exe"));
                }
                return change == null ? data : change(path, data);
            });
        }

        internal static void WriteLocalList(string url, string files)
        {
            // The local list holds only the server address and the given File entries, with no
            // other updater settings.
            File.WriteAllText(LocalList, "<AutoUpdater><Updater><Url>" + url + "</Url></Updater><Files>" + files + "</Files></AutoUpdater>");
        }

        private static string LocalAttribute(string name, string attribute)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(LocalList);
            // Returns null when no File entry has that name.
            XmlElement file = (XmlElement)xml.SelectSingleNode("/AutoUpdater/Files/File[@Name='" + name + "']");
            return file == null ? null : file.GetAttribute(attribute);
        }

        private static string LocalUrl()
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(LocalList);
            return xml.SelectSingleNode("/AutoUpdater/Updater/Url").InnerText;
        }

        [Fact]
        public void Update_FindsDownloadsChecksBacksUpAndInstalls()
        {
            using (TestServer server = StandInServer())
            {
                WriteLocalList(server.Url, OldFiles);
                File.WriteAllText(Path.Combine(AppDir, "readme.txt"), "old");

                // The steps answer Yes to the new-version question, press Finish on the update
                // window, then press OK on the completion message.
                string output = UiDriver.Run("AutoUpdater.exe", ":Yes;FrmUpdate:btnFinish;:OK");

                Assert.Contains("发现新的程序版本，是否立即更新？", output);
                Assert.Contains("readme.txt|1.0.1|下载完成，等待替换", output);
                Assert.Contains("help.txt|1.0.1|下载完成，等待替换", output);
                Assert.Contains("更新完毕！", output);
                // Installed files must equal the server's, and the old readme must be in
                // BackupFiles. The local list must show the new version and the same URL, and
                // DownloadFiles must be gone.
                Assert.Equal(File.ReadAllText(Path.Combine(StandIn, "readme.txt")), File.ReadAllText(Path.Combine(AppDir, "readme.txt")));
                Assert.Equal(File.ReadAllText(Path.Combine(StandIn, "docs", "help.txt")), File.ReadAllText(Path.Combine(AppDir, "docs", "help.txt")));
                Assert.Equal("old", File.ReadAllText(Path.Combine(AppDir, "BackupFiles", "readme.txt")));
                Assert.Equal("1.0.1", LocalAttribute("help.txt", "Version"));
                Assert.Equal(server.Url, LocalUrl());
                Assert.False(Directory.Exists(Path.Combine(AppDir, "DownloadFiles")));
            }
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void Update_BadChecksum_StopsWithoutInstalling(string autoUpdate)
        {
            // help.txt is served damaged so that its checksum fails. This is run with AutoUpdate
            // false and true in the served list.
            using (TestServer server = StandInServer((path, data) => path == "/docs/help.txt" ? Encoding.UTF8.GetBytes("damaged")
                : path == "/UpdateList.xml" ? Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(data).Replace("<AutoUpdate>false", "<AutoUpdate>" + autoUpdate)) : data))
            {
                WriteLocalList(server.Url, OldFiles);

                string output = UiDriver.Run("AutoUpdater.exe", "");

                // No window may be printed, the failure must be logged, and neither file may be
                // installed or versioned up.
                Assert.DoesNotContain("WINDOW", output);
                Assert.Contains("文件校验失败，终止下载", File.ReadAllText(Path.Combine(AppDir, "AutoUpdater.log")));
                Assert.False(File.Exists(Path.Combine(AppDir, "docs", "help.txt")));
                Assert.False(File.Exists(Path.Combine(AppDir, "readme.txt")));
                Assert.Equal("1.0.0", LocalAttribute("help.txt", "Version"));
            }
        }

        [Fact]
        public void Update_FileFailsToCopy_SaysSoAndKeepsOldVersions()
        {
            using (TestServer server = StandInServer())
            {
                WriteLocalList(server.Url, OldFiles);
                // A file named docs blocks the docs folder, so copying help.txt fails. After the
                // error messages the update window is cancelled, and both entries stay at 1.0.0.
                File.WriteAllText(Path.Combine(AppDir, "docs"), "not a folder");

                string output = UiDriver.Run("AutoUpdater.exe", ":Yes;FrmUpdate:btnFinish;:OK;:OK;FrmUpdate:btnCancel");

                Assert.Contains("复制文件过程中发生错误", output);
                Assert.Contains("文件夹失败！", output);
                Assert.DoesNotContain("更新完毕！", output);
                Assert.Equal("1.0.0", LocalAttribute("readme.txt", "Version"));
                Assert.Equal("1.0.0", LocalAttribute("help.txt", "Version"));
            }
        }

        [Fact]
        public void Check_UpToDate_SaysSoOnlyWhenAsked()
        {
            using (TestServer server = StandInServer())
            {
                // The local versions already match. With no argument nothing is shown; with
                // "check" the updater says it is up to date and waits for OK.
                WriteLocalList(server.Url, OldFiles.Replace("1.0.0", "1.0.1"));

                Assert.DoesNotContain("WINDOW", UiDriver.Run("AutoUpdater.exe", ""));
                Assert.Contains("当前版本已是最新！", UiDriver.Run("AutoUpdater.exe", ":OK", "check"));
            }
        }

        [Fact]
        public void EmptyUrl_AsksForServerAddressAndSavesIt()
        {
            using (TestServer server = StandInServer())
            {
                WriteLocalList("", OldFiles);

                // An empty Url opens FrmXmlConfig. The step types the server address into
                // serverbox and presses OK, then answers No to updating, so the address is saved
                // and nothing is installed.
                string output = UiDriver.Run("AutoUpdater.exe", "FrmXmlConfig:serverbox=" + server.Url + ",btnOK;:No");

                Assert.Contains("发现新的程序版本，是否立即更新？", output);
                Assert.Equal(server.Url, LocalUrl());
                Assert.False(File.Exists(Path.Combine(AppDir, "readme.txt")));
            }
        }

        [Fact]
        public void BareLocalList_OnlyRebuildsIt()
        {
            using (TestServer server = StandInServer())
            {
                // A list with no File entries is only rebuilt from the server list, with
                // readme.txt at 1.0.1. Nothing is installed and no window appears.
                WriteLocalList(server.Url, "");

                Assert.DoesNotContain("WINDOW", UiDriver.Run("AutoUpdater.exe", ""));
                Assert.Equal("1.0.1", LocalAttribute("readme.txt", "Version"));
                Assert.Equal(server.Url, LocalUrl());
                Assert.False(File.Exists(Path.Combine(AppDir, "readme.txt")));
            }
        }

        [Fact]
        public void ColumnClick_SortsByThatColumnThenReverses()
        {
            using (FrmUpdate form = new FrmUpdate())
            {
                ListView list = (ListView)form.Controls["lvUpdateList"];
                // Reading Handle makes the list create its native window before items are added.
                Assert.NotEqual(IntPtr.Zero, list.Handle);
                list.Items.Add(new ListViewItem(new[] { "b.txt", "1.0.3" }));
                list.Items.Add(new ListViewItem(new[] { "a.txt", "1.0.1" }));
                list.Items.Add(new ListViewItem(new[] { "c.txt", "1.0.2" }));
                // OnColumnClick is protected, so invoking it raises ColumnClick as a header click
                // would. The form sorts by that column, a second click on the same column reverses
                // the order, and a new column sorts ascending again.
                MethodInfo click = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                Func<string> order = () => string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text));

                click.Invoke(list, new object[] { new ColumnClickEventArgs(1) });
                Assert.Equal("a.txt,c.txt,b.txt", order());
                click.Invoke(list, new object[] { new ColumnClickEventArgs(1) });
                Assert.Equal("b.txt,c.txt,a.txt", order());
                click.Invoke(list, new object[] { new ColumnClickEventArgs(0) });
                Assert.Equal("a.txt,b.txt,c.txt", order());
            }
        }

        [Fact]
        public void CheckForUpdate_ListsMissingAndChangedFilesAndReadsUpdaterSettings()
        {
            string server = Path.Combine(StandIn, "UpdateList.xml");
            WriteLocalList("http://127.0.0.1:1", "<File Name=\"readme.txt\" Version=\"1.0.0\" Path=\"\\\" MD5=\"\"/><File Name=\"help.txt\" Version=\"1.0.1\" Path=\"\\\" MD5=\"\"/>");
            Hashtable ht;

            // readme.txt is older locally, and help.txt is recorded at the root while the server
            // puts it under \docs\, so both count, giving 2. Each entry holds name, version, an
            // empty field, path and MD5.
            Assert.Equal(2, Tools.CheckForUpdate(server, out ht, LocalList));
            Assert.Equal(new[] { "readme.txt", "1.0.1", "", "\\", "e4fc1e5ca4e65afa95b25d2482380c26" }, (string[])ht[0]);
            Assert.Equal(new[] { "help.txt", "1.0.1", "", "\\docs\\", "b4446cc0c27d804a6b7ea6a4905a20b9" }, (string[])ht[1]);
            // Reading the server list also fills the Tools statics: the run file's full path under
            // StartupPath, the name of the file to end, and the AutoUpdate setting.
            Assert.Equal(new[] { Path.Combine(Application.StartupPath, "CaltaLor.exe") }, Tools.runfilelist);
            Assert.Equal(new[] { "CaltaLor.exe" }, Tools.endfilelist);
            Assert.False(Tools.autoupdatefile);
        }

        [Fact]
        public void CheckForUpdate_ReturnsCodesForNoUpdateBareListAndErrors()
        {
            string server = Path.Combine(StandIn, "UpdateList.xml");
            Hashtable ht;

            // The return codes are 0 when every version matches, -9 for a local list with no
            // files, and -1 when the server list can't be read.
            WriteLocalList("http://127.0.0.1:1", OldFiles.Replace("1.0.0", "1.0.1"));
            Assert.Equal(0, Tools.CheckForUpdate(server, out ht, LocalList));
            WriteLocalList("http://127.0.0.1:1", "");
            Assert.Equal(-9, Tools.CheckForUpdate(server, out ht, LocalList));
            Assert.Equal(-1, Tools.CheckForUpdate(Path.Combine(AppDir, "missing.xml"), out ht, LocalList));
        }

        [Fact]
        public void HandleStr_TrimsAndDropsTrailingSlashes()
        {
            // HandleStr returns "" for null, trims spaces and drops one trailing slash or
            // backslash, so "\docs\" becomes "\docs" and "\" becomes "".
            Assert.Equal("", Tools.HandleStr(null));
            Assert.Equal("http://127.0.0.1:8000", Tools.HandleStr(" http://127.0.0.1:8000/ "));
            Assert.Equal("\\docs", Tools.HandleStr("\\docs\\"));
            Assert.Equal("", Tools.HandleStr("\\"));
        }

        [Fact]
        public void CopyFile_CreatesFolderOverwritesAndSkipsMissingSource()
        {
            string source = Path.Combine(AppDir, "readme.txt");
            string dest = Path.Combine(AppDir, "BackupFiles", "sub", "readme.txt");

            // A missing source gives false. With the source present, an existing target is
            // overwritten and true is returned.
            Assert.False(Tools.CopyFile(source, dest));
            File.WriteAllText(source, "new");
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.WriteAllText(dest, "old");
            Assert.True(Tools.CopyFile(source, dest));
            Assert.Equal("new", File.ReadAllText(dest));
        }
    }
}
