/*
 * Exercises the CaltaLor browser program and its helpers. Each test first writes the program's
 * config file beside the test binaries, because the program reads its settings from there. Launch
 * tests run the program in a child process through UiDriver and check the window texts it prints.
 * The other tests call the window, service and parsing code in this process, some of them against
 * a local TestServer. All tests share that config file, the cache folder and static state in
 * SystemContext and ServiceUtil, and the assembly runs them one at a time.
 */
using CaltaLor.Global;
using CaltaLor.Utils;
using CaltaLor.VO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class BrowserTests
    {
        private static readonly string AppDir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string Cache = Path.Combine(AppDir, "cache");

        /// <summary>
        /// 写浏览器程序的配置文件
        /// </summary>
        private static void WriteConfig(string settings)
        {
            // Every config has a LogonUrl on port 1 of the local host and a relative cache folder.
            // A test's extra appSettings entries follow these, so it adds only the keys it needs.
            File.WriteAllText(Path.Combine(AppDir, "CaltaLor.exe.config"), "<configuration><appSettings><add key=\"LogonUrl\" value=\"http://127.0.0.1:1/home\"/><add key=\"CachePath\" value=\"cache\"/>" + settings + "</appSettings></configuration>");
        }

        [Fact]
        public void Start_OpensConfiguredOrGivenAddress()
        {
            WriteConfig("");

            Assert.Contains("http://127.0.0.1:1/home", UiDriver.Run("CaltaLor.exe", "CaltaLor:Close"));
            Assert.Contains("http://127.0.0.1:1/given", UiDriver.Run("CaltaLor.exe", "CaltaLor:Close", "http://127.0.0.1:1/given"));
            Assert.Contains("http://127.0.0.1:1/link?a=1", UiDriver.Run("CaltaLor.exe", "CaltaLor:Close", "caltalor://open?url=http://127.0.0.1:1/link?a=1;"));
        }

        [Fact]
        public void Start_ClearsRequestedCacheOrCookiesOnceBeforeTheEngine()
        {
            // Builds a cache holding cookie files next to engine cache files, one of them nested
            // in GPUCache, to see which ones the program deletes.
            Directory.CreateDirectory(Path.Combine(Cache, "GPUCache"));
            foreach (string file in new[] { "Cookies", "Cookies-journal", "data_0", "GPUCache/data_1" })
            {
                File.WriteAllText(Path.Combine(Cache, file), "x");
            }

            WriteConfig("<add key=\"ClearCache\" value=\"True\"/>");
            UiDriver.Run("CaltaLor.exe", "CaltaLor:Close");
            // ClearCache removes everything except the two cookie files. The program then drops
            // the key from the config, so the clearing happens only once.
            Assert.Equal(new[] { "Cookies", "Cookies-journal" }, Directory.GetFileSystemEntries(Cache).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Null(ConfigUtil.GetAppConfig("ClearCache"));

            WriteConfig("<add key=\"ClearCookie\" value=\"True\"/>");
            UiDriver.Run("CaltaLor.exe", "CaltaLor:Close");
            // ClearCookie empties the folder, cookie files included, and its key is removed from
            // the config as well.
            Assert.Empty(Directory.GetFileSystemEntries(Cache));
            Assert.Null(ConfigUtil.GetAppConfig("ClearCookie"));
        }

        [Fact]
        public void Start_WithCheckUpdate_StartsUpdaterBesideIt()
        {
            string log = Path.Combine(AppDir, "AutoUpdater.log");
            // The updater appends to this log, so it is deleted first; otherwise a line from an
            // earlier run could pass the test.
            File.Delete(log);
            using (TestServer server = UpdaterTests.StandInServer())
            {
                // These local versions (1.0.1) match what the local update server lists, so the
                // updater the program starts should find nothing to update.
                UpdaterTests.WriteLocalList(server.Url, "<File Name=\"readme.txt\" Version=\"1.0.1\" Path=\"\\\"/><File Name=\"help.txt\" Version=\"1.0.1\" Path=\"\\docs\\\"/>");
                WriteConfig("<add key=\"CheckUpdate\" value=\"true\"/>");

                UiDriver.Run("CaltaLor.exe", "CaltaLor:Close");
                // The updater runs on its own and may finish after the program closes, so the log
                // is polled every 200 ms for up to 20 s.
                for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains("没有需要更新的文件")); i++)
                {
                    Thread.Sleep(200);
                }
                Assert.Contains("没有需要更新的文件", File.ReadAllText(log));
            }
        }

        [Fact]
        public void SecondCopy_WithShortAddress_SignalsTheFirstAndExits()
        {
            // Creates the named event a running first copy would wait on. Starting with the short
            // address "a.html" must set it and return without opening a window.
            using (EventWaitHandle first = new EventWaitHandle(false, EventResetMode.AutoReset, "CaltaLorStartEvent"))
            {
                typeof(CaltaLor.CaltaLor).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "a.html" } });
                Assert.True(first.WaitOne(0));
            }
        }

        [Fact]
        public void Window_ShowsForwardedAddressComesToFrontAndTakesClearRequests()
        {
            WriteConfig("");
            // Gives the form an unnamed event, so setting it below reaches only this form and
            // never another running copy.
            CaltaLor.Program.ProgramStarted = new EventWaitHandle(false, EventResetMode.AutoReset);
            using (CaltaLor.CaltaLor form = new CaltaLor.CaltaLor())
            {
                ApiUtil.COPYDATASTRUCT cds;
                // Builds the payload one copy sends another: dwData 100, the address, and cbData
                // counting the terminating null character.
                cds.dwData = new IntPtr(100);
                cds.lpData = "http://127.0.0.1:1/forwarded";
                cds.cbData = cds.lpData.Length + 1;
                IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
                Marshal.StructureToPtr(cds, data, false);
                MethodInfo wndProc = form.GetType().GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
                // WndProc is protected, so reflection calls it with message 74 (WM_COPYDATA) and
                // the structure's address in lParam. The browser control must then show the
                // forwarded address.
                wndProc.Invoke(form, new object[] { System.Windows.Forms.Message.Create(form.Handle, 74, IntPtr.Zero, data) });
                Assert.Equal("http://127.0.0.1:1/forwarded", form.Controls["browser"].Text);

                // Minimizes the form and then signals the start event the way a second copy would.
                // The loop pumps messages for up to 5 s while the form restores itself.
                form.WindowState = FormWindowState.Minimized;
                CaltaLor.Program.ProgramStarted.Set();
                for (int i = 0; i < 50 && form.WindowState == FormWindowState.Minimized; i++)
                {
                    Thread.Sleep(100);
                    Application.DoEvents();
                }
                Assert.Equal(FormWindowState.Normal, form.WindowState);

                ((ToolStripMenuItem)form.MainMenuStrip.Items[0]).DropDownItems[1].PerformClick();
                Assert.True(SystemContext.ClearCookie);
                Assert.False(SystemContext.ClearCache);
                SystemContext.ClearCookie = false;
            }
        }

        [Fact]
        public void Service_FetchesTokenAndSendsAuthorizedGetAndPost()
        {
            string startTime = DateTimeUtil.CurrentTimeMillis().ToString();
            // The server answers /token with token "abc", valid for 7200 s from now. Any other
            // request gets back its method, its elsAccount and accessToken headers, and its body,
            // so the reply shows what ServiceUtil attached.
            using (TestServer server = new TestServer(request => Encoding.UTF8.GetBytes(request.Url.AbsolutePath == "/token"
                ? "{\"statusCode\":\"200\",\"accessToken\":\"abc\",\"expires\":\"7200\",\"startTime\":\"" + startTime + "\"}"
                : request.HttpMethod + " " + request.Headers["elsAccount"] + " " + request.Headers["accessToken"] + " " + new StreamReader(request.InputStream).ReadToEnd())))
            {
                WriteConfig("<add key=\"TokenUrl\" value=\"" + server.Url + "/token\"/><add key=\"ElsAccount\" value=\"100000\"/>");

                // A GET has an empty body, hence the trailing space. Both calls carry account
                // 100000 from the config and the token fetched from TokenUrl.
                Assert.Equal("GET 100000 abc ", ServiceUtil.GetResponseTextByGet(server.Url + "/data"));
                Assert.Equal("POST 100000 abc name=%E5%BC%A0%20%E4%B8%89", ServiceUtil.GetResponseTextByPost(server.Url + "/data", new Dictionary<string, string> { { "name", "张 三" } }));
                Assert.True(ServiceUtil.IsTokenValid());
            }
        }

        [Fact]
        public void GetToken_RefusedStatusOrMessage_ReturnsFalseAndLogsTheMessage()
        {
            // A 401 status with a message: GetToken must return false and write the message to
            // Log.txt.
            string body = "{\"statusCode\":\"401\",\"message\":\"帐号被拒绝\"}";
            using (TestServer server = new TestServer(request => request.Url.AbsolutePath == "/token" ? Encoding.UTF8.GetBytes(body) : null))
            {
                WriteConfig("<add key=\"TokenUrl\" value=\"" + server.Url + "/token\"/>");
                Assert.False(ServiceUtil.GetToken());
                Assert.Contains("帐号被拒绝", File.ReadAllText(Path.Combine(AppDir, "Log.txt")));

                // An unknown path gets a 404 with an empty body, which must also make GetToken
                // return false.
                WriteConfig("<add key=\"TokenUrl\" value=\"" + server.Url + "/missing\"/>");
                Assert.False(ServiceUtil.GetToken());
            }
        }

        [Fact]
        public void IsTokenValid_EndsAfterExpiresSeconds()
        {
            // Sets the token state directly. With a 7200 s lifetime, a start 7190 s ago is still
            // valid and one 7210 s ago is not. With no token the state is invalid even when it has
            // just started.
            ServiceUtil.AccessToken = "abc";
            ServiceUtil.Expires = 7200;
            ServiceUtil.StartTime = DateTimeUtil.CurrentTimeMillis() - 7190 * 1000L;
            Assert.True(ServiceUtil.IsTokenValid());
            ServiceUtil.StartTime = DateTimeUtil.CurrentTimeMillis() - 7210 * 1000L;
            Assert.False(ServiceUtil.IsTokenValid());
            ServiceUtil.AccessToken = null;
            ServiceUtil.StartTime = DateTimeUtil.CurrentTimeMillis();
            Assert.False(ServiceUtil.IsTokenValid());
        }

        [Fact]
        public void AppendParamAtUrl_ReplacesOrAddsTheParameter()
        {
            // An existing parameter, matched case-insensitively, is removed and the new value
            // appended at the end. "?" is added when the URL has no query, and "xp" is never taken
            // for "p".
            Assert.Equal("http://h/a?x=1&p=9", ServiceUtil.AppendParamAtUrl("http://h/a?x=1&p=2", "p", "9"));
            Assert.Equal("http://h/a?x=1&p=9", ServiceUtil.AppendParamAtUrl("http://h/a?P=2&x=1", "p", "9"));
            Assert.Equal("http://h/a?p=9", ServiceUtil.AppendParamAtUrl("http://h/a", "p", "9"));
            Assert.Equal("http://h/a?xp=1&p=9", ServiceUtil.AppendParamAtUrl("http://h/a?xp=1&p=2", "p", "9"));
        }

        [Fact]
        public void JsonUtil_ReadsMessageListIntoQueryResult()
        {
            // Total, the row's title and its send count come from the JSON. IsRead is expected to
            // stay false even though the row says true.
            QueryResult<CaltaLor.VO.Message> result = JsonUtil.JsonDeserializeBySingleData<QueryResult<CaltaLor.VO.Message>>(
                "{\"total\":5,\"rows\":[{\"elsAccount\":\"100000\",\"msgTitle\":\"通知\",\"sendCount\":2,\"isRead\":true}]}");

            Assert.Equal(5, result.Total);
            Assert.Equal("通知", result.Rows.Single().MsgTitle);
            Assert.Equal(2, result.Rows[0].SendCount);
            Assert.False(result.Rows[0].IsRead);
        }

        [Fact]
        public void GetQueryParam_ReadsUpToSeparatorOrEnd()
        {
            // The url value runs to the first ";" and keeps its own "?" and "&". It is still found
            // after "&". For "myurl=" there is no match, which gives an empty string.
            Assert.Equal("http://h/a?b=1&c=2", WebUtil.GetQueryParam("caltalor://open?url=http://h/a?b=1&c=2;x=1", "url", ";"));
            Assert.Equal("http://h/", WebUtil.GetQueryParam("caltalor://open?x=1&url=http://h/", "url", ";"));
            Assert.Equal("", WebUtil.GetQueryParam("caltalor://open?myurl=http://h/", "url", ";"));
        }
    }
}
