/*
 * Drives the program's backend-facing entry points against a local backend replacement, whose
 * files live under ProgramFixture.BackendData, and a local MQTT broker, logged in as u-net-test.
 * The constructor saves the three login rows of settings, writes test values and calls
 * init_logininfo; Dispose deletes those keys, puts the saved rows back and removes the user's
 * uploads folder, so every test starts and ends with the same login. Tests arrange the backend by
 * writing files through Data and check the results through callbacks, settings, files and the
 * scripts the program sends to the page.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using AutoUpdaterDotNET;
using lanrilin.Controls;
using Newtonsoft.Json;
using Xunit;

namespace lanrilin.Tests
{
    /// <summary>The jobs that talk to the backend replacement and the broker, as the logged-in user u-net-test.</summary>
    [Collection("program")]
    public class BackendTests : IDisposable
    {
        /// <summary>
        /// Written as useruid; Publish also uses it as the MQTT topic, and Data uses it as the name
        /// of the user's uploads folder.
        /// </summary>
        const string Uid = "u-net-test";
        const string UserKeys = "('useruid', 'usertoken', 'usersid')";
        readonly ProgramFixture program;
        /// <summary>
        /// Field initializers run before the constructor body, so this copy holds the rows as they
        /// were before the test values overwrite them.
        /// </summary>
        readonly DataTable saved = SQLiteHelper.ExecuteDataTable("select key, value, remark from settings where key in " + UserKeys);
        readonly string uploads = Data("uploads", Uid);

        public BackendTests(ProgramFixture program)
        {
            this.program = program;
            // The test values are written before init_logininfo so that call sees them; the empty
            // object asks for no MQTT, unlike the later test, which passes mqtt = 1.
            program.Sqlite.ExecuteSql("replace into settings (key, value, remark) values ('useruid', '" + Uid + "', ''), ('usertoken', 'tok-net', ''), ('usersid', 's-net', '')");
            program.External.init_logininfo(new { });
        }

        public void Dispose()
        {
            // Deleting first means a key that had no row before the test stays absent, because
            // only rows that were saved get set again.
            program.Sqlite.ExecuteSql("delete from settings where key in " + UserKeys);
            foreach (DataRow row in saved.Rows) SQLiteHelper.SetSettingByKey((string)row[0], (string)row[1], (string)row[2]);
            program.External.reSendToWebBrowser();
            if (Directory.Exists(uploads)) Directory.Delete(uploads, true);
        }

        [Fact]
        public void UpdateCheckFollowsTheFlagsAndTheUpdaterSeesTheNewVersion()
        {
            // The flags file maps "0" to the tag t1, and the tag folder is served as Backend +
            // "/POS/t1/", which is the URL asserted below.
            string flags = Data("updflags.json"), tag = Data("POS", "t1"), verXml = Path.Combine(tag, "ver.xml");
            UpdateInfoEventArgs seen = null;
            var raised = new ManualResetEventSlim();
            CheckForUpdateEventHandler handler = args => { seen = args; raised.Set(); };
            AutoUpdater.CheckForUpdateEvent += handler;
            // Saved because GetUpdateUrl replaces App.Config when ver.xml carries parms, as
            // asserted further down.
            Configs config = App.Config;
            try
            {
                Directory.CreateDirectory(tag);
                File.WriteAllText(verXml, "<item><version>9.9.9.9</version><url>" + Backend + "/POS/t1/setup.exe</url></item>");
                File.WriteAllText(flags, "{\"0\":\"t1\"}");
                string url = Configs.GetUpdateUrl();
                Assert.Equal(Backend + "/POS/t1/ver.xml", url);
                AutoUpdater.Start(url, typeof(App).Assembly);
                // The handler sets the event once AutoUpdater reports its check, so the test waits
                // up to 20 seconds before reading the args it stored.
                Assert.True(raised.Wait(20000), "CheckForUpdateEvent not raised");
                Assert.True(seen.IsUpdateAvailable);
                Assert.Equal("9.9.9.9", seen.CurrentVersion);
                Assert.Equal(Backend + "/POS/t1/setup.exe", seen.DownloadURL);
                // encrypted parms replace App.Config, and their UPDATEURL is the answer
                var parms = JsonConvert.DeserializeObject<Configs>(JsonConvert.SerializeObject(config));
                parms.UPDATEURL = Backend + "/POS/t1/ver2.xml";
                // This ver.xml has encrypted parms and no url; GetUpdateUrl must answer with the
                // UPDATEURL from parms and install parms as App.Config.
                File.WriteAllText(verXml, "<item><version>9.9.9.9</version><parms>" + Utils.Encrypt(JsonConvert.SerializeObject(parms)) + "</parms></item>");
                Assert.Equal(parms.UPDATEURL, Configs.GetUpdateUrl());
                Assert.Equal(parms.UPDATEURL, App.Config.UPDATEURL);
                App.Config = config;
                // no flags: no update
                File.Delete(flags);
                // With the flags file gone, GetUpdateUrl returns an empty string rather than a
                // URL.
                Assert.Equal("", Configs.GetUpdateUrl());
            }
            finally
            {
                // Unsubscribing keeps later AutoUpdater checks from reaching this handler;
                // File.Delete does not throw when the file is already gone.
                AutoUpdater.CheckForUpdateEvent -= handler;
                App.Config = config;
                File.Delete(flags);
                Directory.Delete(tag, true);
            }
        }

        [Fact]
        public void ClearDataClearsTheBackendAndMovesDataDbAside()
        {
            // The token table pairs "Bearer tok-net", which matches the usertoken the constructor
            // writes, with Uid.
            File.WriteAllText(Data("tokens.json"), "{\"Bearer tok-net\":\"" + Uid + "\"}");
            try
            {
                Directory.CreateDirectory(uploads);
                // islocalonly 0 with code 000000 is refused: the failure callback gets text
                // starting with "{", and both data.db and uploads are untouched.
                Assert.StartsWith("{", Clear("0", "000000", fail: true));
                Assert.True(File.Exists(SQLiteHelper.FullPath) && Directory.Exists(uploads));
                // Code 123456 clears on the backend: uploads is deleted and the clear is logged
                // with Uid in vipclear.log.
                Assert.Equal("success", Clear("0", "123456"));
                Assert.False(Directory.Exists(uploads));
                Assert.Contains("zhangguizhinang\t" + Uid, File.ReadAllText(Data("vipclear.log")));
                Assert.True(RestoreDataDb(), "data.db was not moved aside");
                Directory.CreateDirectory(uploads);
                // islocalonly 1 succeeds with 000000 and leaves the backend's uploads alone, yet
                // data.db is still moved aside.
                Assert.Equal("success", Clear("1", "000000"));
                Assert.True(Directory.Exists(uploads));
                Assert.True(RestoreDataDb(), "data.db was not moved aside");
            }
            finally
            {
                // Repeated here so a failed assertion does not leave data.db moved aside; it
                // returns false when nothing is moved.
                RestoreDataDb();
                File.Delete(Data("tokens.json"));
            }
        }

        [Fact]
        public void UploadDataPostsDataDbUnderTheUsersSysUid()
        {
            var done = new Callback();
            program.External.uploaddata(done);
            Assert.Equal("uploaddata success", done.Next()[0]);
            Assert.Equal(File.ReadAllBytes(SQLiteHelper.FullPath), File.ReadAllBytes(Path.Combine(uploads, Path.GetFileName(SQLiteHelper.FullPath))));
        }

        [Fact]
        public void MqttCommandsOnTheUsersTopicReachThePageTheDatabaseAndTheBackend()
        {
            // The upload path is built by plain concatenation, so SQLiteHelper.directory has to
            // end with a path separator for it to match the download's folder.
            string download = Path.Combine(SQLiteHelper.directory, "net-dl.txt"), upload = SQLiteHelper.directory + "net-up.txt";
            var orders = new Callback();
            // WaitFor and CountOf only look at scripts logged after this index, so scripts from
            // earlier tests cannot satisfy them.
            int from = program.Scripts.Count;
            program.External.init_logininfo(new { mqtt = 1 }, orders);
            program.Scripts.WaitFor(from, "window.$userinfo=", Uid);
            try
            {
                // the subscription completes in the background: the first command is repeated until it arrives
                string main = "[cef] " + App.browserShowObj.browser.Address + " ";
                // Republishes every 500 ms until the page has run popped('net') once, and fails
                // after 20 seconds.
                for (var end = DateTime.Now.AddSeconds(20); program.Scripts.CountOf(from, main + "popped('net')") == 0; Thread.Sleep(500))
                {
                    Assert.True(DateTime.Now < end, "PopMsg did not reach the page");
                    Publish("{\"sendtype\":4,\"msg\":\"popped('net')\"}");
                }
                // Type 5 carries SQL that the program runs on its own database.
                Publish("{\"sendtype\":5,\"msg\":\"replace into settings (key, value, remark) values ('net_mqtt', '5', '')\"}");
                ProgramFixture.Wait(() => SQLiteHelper.GetSettingByKey("net_mqtt") == "5");
                Directory.CreateDirectory(Data("files", "dl"));
                File.WriteAllText(Data("files", "dl", "net-dl.txt"), "from the backend");
                // Type 3 downloads the URL in filepath into the database directory.
                Publish("{\"sendtype\":3,\"filepath\":\"" + Backend + "/dl/net-dl.txt\"}");
                ProgramFixture.Wait(() => File.Exists(download) && File.ReadAllText(download) == "from the backend");
                File.WriteAllText(upload, "to the backend");
                // Type 2 names a file in the database directory to upload and type 0 carries no
                // file; the wait needs both that file and today's yyyyMMdd.log in uploads.
                Publish("{\"sendtype\":2,\"filepath\":\"net-up.txt\"}");
                Publish("{\"sendtype\":0}");
                ProgramFixture.Wait(() => File.Exists(Path.Combine(uploads, Path.GetFileName(upload))) && File.Exists(Path.Combine(uploads, DateTime.Today.ToString("yyyyMMdd") + ".log")));
                // only a message with an order number is handed to the page's callback
                Publish("{\"sendtype\":9,\"msg\":\"no order\"}");
                Publish("{\"sendtype\":9,\"orderno\":\"N-net-1\"}");
                // Next yields the second type 9 message verbatim, which shows the first one,
                // without orderno, was not passed on.
                Assert.Equal("{\"sendtype\":9,\"orderno\":\"N-net-1\"}", orders.Next()[0]);
            }
            finally
            {
                program.Sqlite.ExecuteSql("delete from settings where key = 'net_mqtt'");
                File.Delete(download);
                File.Delete(upload);
                File.Delete(Data("files", "dl", "net-dl.txt"));
            }
        }

        static string Backend => App.Config.HttpUrl;

        /// <summary>
        /// For example, Data("files", "dl", "x") gives BackendData/files/dl/x.
        /// </summary>
        static string Data(params string[] parts) => Path.Combine(new[] { ProgramFixture.BackendData }.Concat(parts).ToArray());

        string Clear(string islocalonly, string vscode, bool fail = false)
        {
            Callback ok = new Callback(), failed = new Callback();
            program.External.clearData(new { islocalonly, vscode }, ok, failed);
            // Only the callback the test expects is read, so a wrong outcome shows up as that
            // callback not being called.
            return (string)(fail ? failed : ok).Next()[0];
        }

        /// <summary>Puts back the database that clearData moved aside (beside it, as yyyyMMddHHmmssffff + data.db); false if none was.</summary>
        static bool RestoreDataDb()
        {
            // yyyyMMddHHmmssffff is 4+2+2+2+2+2+4 = 18 digits; the pattern needs them before
            // data.db, which leaves out data.db itself.
            string moved = Directory.GetFiles(Path.GetDirectoryName(SQLiteHelper.FullPath), "*data.db").LastOrDefault(f => Regex.IsMatch(f, @"\d{18}data\.db$"));
            if (moved == null) return false;
            // Records whether clearData left no data.db before any file recreated there is
            // replaced by the moved copy.
            bool gone = !File.Exists(SQLiteHelper.FullPath);
            File.Delete(SQLiteHelper.FullPath);
            File.Move(moved, SQLiteHelper.FullPath);
            return gone;
        }

        static void Publish(string message)
        {
            // Quotes inside the message are escaped so it stays one -m argument; -q 1 publishes at
            // QoS 1 on the user's topic.
            var start = new ProcessStartInfo("mosquitto_pub", "-h 127.0.0.1 -q 1 -t " + Uid + " -m \"" + message.Replace("\"", "\\\"") + "\"") { UseShellExecute = false };
            using (Process publish = Process.Start(start))
            {
                publish.WaitForExit();
                // A nonzero exit means the broker did not take the message.
                Assert.Equal(0, publish.ExitCode);
            }
        }
    }
}
