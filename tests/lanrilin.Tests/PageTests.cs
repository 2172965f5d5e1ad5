/*
 * Drives the running program from the page's side through the fixture it shares with the other
 * "program" tests. Each test calls the bound "external" or "sqlitePlugin" object and then checks
 * three things: the answers passed to recorded callbacks, the scripts the program sends to its
 * browsers, and the state of the forms. Tests that change shared settings or windows put them back
 * before they end, because the next test runs on the same program, database and second screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;
using lanrilin.Browser;
using lanrilin.Controls;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lanrilin.Tests
{
    [Collection("program")]
    public class PageTests
    {
        readonly ProgramFixture program;

        public PageTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void SqlitePluginQueriesExecutesAndBatchesAllOrNothing()
        {
            SQLitePlugin sqlite = program.Sqlite;
            // Creating the table if needed and then emptying it lets the test start from no rows
            // even if an earlier run left the table behind.
            sqlite.ExecuteSql("create table if not exists plugin_test (id integer, name text); delete from plugin_test;");
            var ok = new Callback();
            sqlite.ExecuteSql("insert into plugin_test values (1, 'a')", ok);
            Assert.Equal(1, ok.Next()[0]);
            // A single string of statements with surrounding spaces is split on ';' and run as a
            // batch, and the batch returns 1 when it succeeds.
            Assert.Equal(1, sqlite.ExecuteSqlBatch_sqls(" insert into plugin_test values (2, 'b');insert into plugin_test values (3, null); "));
            // ExecuteQuery returns the rows as a JSON array string and also passes the same JSON
            // to the callback.
            var rows = JArray.Parse(sqlite.ExecuteQuery("select * from plugin_test order by id", ok));
            Assert.Equal(rows.ToString(), JArray.Parse((string)ok.Next()[0]).ToString());
            // Column values come back as strings, so the integer ids read as "1", "2", "3".
            Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => (string)r["id"]));
            // A null column comes back as an empty string rather than a JSON null.
            Assert.Equal("", (string)rows[2]["name"]);

            var fail = new Callback();
            // The second statement fails, so the whole batch throws and onfail gets a JSON object
            // whose message names the missing table.
            Assert.ThrowsAny<Exception>(() => sqlite.ExecuteSqlBatch(new List<string> { "insert into plugin_test values (4, 'd')", "insert into nowhere values (1)" }, ok, fail));
            Assert.Contains("nowhere", (string)JObject.Parse((string)fail.Next()[0])["message"]);
            // The first insert of the failed batch was rolled back: no row with id 4 is left.
            Assert.Equal("0", JArray.Parse(sqlite.ExecuteQuery("select count(*) n from plugin_test where id=4"))[0]["n"].ToString());
            Assert.ThrowsAny<Exception>(() => sqlite.ExecuteQuery("select * from nowhere", null, fail));
            Assert.NotNull(JObject.Parse((string)fail.Next()[0])["code"]);
            // a message that quotes the statement still reaches the page as JSON
            Assert.ThrowsAny<Exception>(() => sqlite.ExecuteQuery("selec 1", null, fail));
            Assert.Contains("\"selec\"", (string)JObject.Parse((string)fail.Next()[0])["message"]);
            // A batch of only whitespace runs nothing but still answers success with 1.
            Assert.Equal(1, sqlite.ExecuteSqlBatch_sqls("  ", ok));
            Assert.Equal(1, ok.Next()[0]);
            sqlite.ExecuteSql("drop table plugin_test");
        }

        [Fact]
        public void CreatedAndResendGiveTheStartUpData()
        {
            var cb = new Callback();
            // created returns the start-up data as a JSON string and separately calls back with
            // "created".
            JObject data = JObject.Parse(program.External.created(cb));
            Assert.Equal("created", cb.Next()[0]);
            foreach (string key in new[] { "$advert", "$clerks", "$storeinfo", "$setting", "$userinfo", "$zjsk" }) Assert.True(data.ContainsKey(key), key);
            Assert.Equal("zhangguizhinang", (string)data["$setting"]["SystemName"]);
            Assert.Equal("直接收款", (string)data["$zjsk"][0]["name"]);

            // Only script lines written after this count are searched, so scripts from earlier
            // tests can't satisfy WaitFor.
            int from = program.Scripts.Count;
            program.External.reSendToWebBrowser();
            program.Scripts.WaitFor(from, "window.$setting=", "zhangguizhinang");
            program.Scripts.WaitFor(from, "window.$zjsk=", "直接收款");
        }

        [Fact]
        public void UpdateSettingAnswersTheNewSettingAndSwitchesTheSecondScreensAds()
        {
            var ok = new Callback();
            // The advert control is the first control in Panel1 of the second screen's split
            // container.
            var ad = (AdvertHtmlControl)App.frmBack.Controls.OfType<SplitContainer>().First().Panel1.Controls[0];
            Assert.Equal("1", ad.showad);
            try
            {
                // updateSetting runs the SQL and then answers with the reloaded settings as JSON
                // in the callback's second argument.
                program.External.updateSetting("replace into settings (key, value, remark) values ('show_ad', '0', '')", ok);
                object[] call = ok.Next();
                Assert.Equal("0", (string)JObject.Parse((string)call[1])["$setting"]["show_ad"]);
                // The advert control picks up the new value asynchronously, so the test polls
                // instead of asserting at once.
                ProgramFixture.Wait(() => ad.showad == "0");
            }
            finally
            {
                // Deleting the row, rather than writing '1', puts the setting back to its default,
                // which shows ads ("1").
                program.External.updateSetting("delete from settings where key='show_ad'", ok);
                ok.Next();
                ProgramFixture.Wait(() => ad.showad == "1");
            }
            var fail = new Callback();
            Assert.ThrowsAny<Exception>(() => program.External.updateSetting("update nowhere set a=1", ok, fail));
            // Unlike the SQLite plugin, updateSetting gives onfail the plain message, not a JSON
            // object.
            Assert.Contains("nowhere", (string)fail.Next()[0]);
        }

        [Fact]
        public void SecondScreenShowsScreen2AndThePricePanelOnlyWithAList()
        {
            ProgramFixture.Wait(() => App.frmBack != null && App.frmBack.Visible);
            // Moved off its screen, FormBack puts itself back over the whole second screen.
            App.frmBack.Invoke(new Action(() => App.frmBack.Location = new System.Drawing.Point(5, 5)));
            // The check follows the synchronous Invoke directly, so the form has already snapped
            // back by the time Location is set.
            Assert.Equal(App.secondaryScreen.Bounds, App.frmBack.Bounds);
            BrowserBack back = App.browserBackObj;
            Assert.EndsWith("screen2.html", back.browser.Address);
            var split = App.frmBack.Controls.OfType<SplitContainer>().First();
            int from = program.Scripts.Count;
            // A non-empty screen2ShowList is rendered by a makeHtml( call on screen2.html and
            // expands Panel2.
            program.External.reloadScreen2(new { screen2ShowList = new[] { new { name = "cola" } } });
            program.Scripts.WaitFor(from, "screen2.html", "makeHtml(", "cola");
            ProgramFixture.Wait(() => !split.Panel2Collapsed);
            // A null list and an object with no screen2ShowList at all both collapse Panel2.
            program.External.reloadScreen2(new { screen2ShowList = (object)null });
            ProgramFixture.Wait(() => split.Panel2Collapsed);
            program.External.reloadScreen2(new { screen2ShowList = new[] { new { name = "cola" } } });
            ProgramFixture.Wait(() => !split.Panel2Collapsed);
            program.External.reloadScreen2(new { });
            ProgramFixture.Wait(() => split.Panel2Collapsed);
        }

        [Fact]
        public void SwitchwindowOpensTheOnlineDialogWithItsExternalOnce()
        {
            // switchwindow loads files/online/index.html under the backend data folder, so the
            // page must exist first.
            Directory.CreateDirectory(Path.Combine(ProgramFixture.BackendData, "files/online"));
            File.WriteAllText(Path.Combine(ProgramFixture.BackendData, "files/online/index.html"), "<p>online</p>");
            SetUser("Bearer tok-1", "uid-1", "sid-1");
            var print = new Callback();
            int from = program.Scripts.Count;
            program.External.switchwindow(new { shop = "s1" }, print);
            ProgramFixture.Wait(() => App.frmOnLine != null && App.frmOnLine.Visible && App.frmOnLine.Controls.Count > 0);
            Form first = App.frmOnLine;
            // A second call while the dialog is open reuses the same form instead of opening
            // another one.
            program.External.switchwindow(new { shop = "s2" }, print);
            Assert.Same(first, App.frmOnLine);
            // The page received the first call's data, with shop s1, as Window.parentinfo.
            program.Scripts.WaitFor(from, "online/index.html", "Window.parentinfo=", "\"shop\":\"s1\"");

            // The online dialog's browser binds its own "external", an OnLine object, separate
            // from the main page's Notify.
            var online = (OnLine)((ChromiumWebBrowser)first.Controls[0]).JavascriptObjectRepository.GetBoundObject("external");
            // The stored token is "Bearer tok-1", and getaccesstoken returns it without the
            // "Bearer " prefix.
            Assert.Equal("tok-1", online.getaccesstoken());
            Assert.Equal("uid-1", online.getsysuid());
            Assert.Equal("sid-1", online.getsyssid());
            var ok = new Callback();
            // PrintPOS on the online page forwards the JSON unchanged to the print callback given
            // to switchwindow, then answers "PrintPOS success".
            online.PrintPOS("{\"title\":\"t\"}", ok);
            Assert.Equal("{\"title\":\"t\"}", print.Next()[0]);
            Assert.Equal("PrintPOS success", ok.Next()[0]);

            // Calling switchwindow from inside the dialog clears App.frmOnLine at once and hides
            // the form afterwards.
            online.switchwindow();
            Assert.Null(App.frmOnLine);
            ProgramFixture.Wait(() => !first.Visible);
            // Clearing the user keeps later tests from seeing this test's login.
            SetUser("", "", "");
        }

        [Fact]
        public void WindowAndPageCalls()
        {
            Notify external = program.External;
            external.hideControlBox();
            Assert.False(App.frmShow.ControlBox);
            external.showControlBox();
            Assert.True(App.frmShow.ControlBox);
            int from = program.Scripts.Count;
            // showTipsDialog marks the program as closing, removes the control box and tells the
            // page to show its tips dialog; closeCancel undoes the first two.
            external.showTipsDialog();
            Assert.True(App.isClose);
            Assert.False(App.frmShow.ControlBox);
            program.Scripts.WaitFor(from, "showTipsDialog=true");
            external.closeCancel();
            Assert.True(App.frmShow.ControlBox && !App.isClose);

            var cb = new Callback();
            external.popmsg("alert('hi')", cb);
            Assert.Equal("popmsg success", cb.Next()[0]);
            program.Scripts.WaitFor(from, "index.html", "alert('hi')");
            // downloaddata answers with the same "popmsg success" text as popmsg.
            external.downloaddata("x", cb);
            Assert.Equal("popmsg success", cb.Next()[0]);
            external.showDevTools();
            program.Scripts.WaitFor(from, "[cef-devtools]");
            external.showPopup();
            ProgramFixture.Wait(() => App.popupObj.mainform.Visible);
            // The popup form belongs to another UI thread, so it is hidden through Invoke.
            App.popupObj.mainform.Invoke(new Action(App.popupObj.mainform.Hide));

            // With the database file deleted, reloadForm has to recreate it, which includes
            // writing the current version setting.
            File.Delete(SQLiteHelper.FullPath);
            external.reloadForm();
            Assert.Equal(Configs.Version, SQLiteHelper.GetSettingByKey("version"));
        }

        [Fact]
        public void MacVersionAndApiUrls()
        {
            Notify external = program.External;
            // The network card: the interface of the default route.
            string card = File.ReadLines("/proc/net/route").Select(l => l.Split('\t')).First(f => f[1] == "00000000")[0];
            // getMac returns the interface's address from sysfs without colons and in upper case.
            Assert.Equal(File.ReadAllText("/sys/class/net/" + card + "/address").Trim().Replace(":", "").ToUpper(), external.getMac());
            Assert.Equal(Configs.Version, external.getVersion());
            Configs.is_product = false;
            // A non-product build adds a fixed suffix to the version; the finally restores the
            // static flag for the other tests.
            try { Assert.Equal(Configs.Version + "(体验版)", external.getVersion()); }
            finally { Configs.is_product = true; }
            Assert.Equal(App.Config.APIURL, external.getApiUrl("ip"));
            Assert.Equal(App.Config.POSURL, external.getApiUrl("posurl"));
            Assert.Equal(App.Config.VIPURL, external.getApiUrl("vipurl"));
            Assert.Equal(App.Config.PUSHURL, external.getApiUrl("pushurl"));
            Assert.Equal(App.Config.PAYURL, external.getApiUrl("payurl"));
            Assert.Equal(App.Config.WEBSOCKETURL, external.getApiUrl("webSocketUrl"));
            // An unknown key gives an empty string, not an error.
            Assert.Equal("", external.getApiUrl("other"));
            Assert.StartsWith("http://127.0.0.1", App.Config.POSURL);
        }

        [Fact]
        public void LogsOfThirtyDaysAndMoreAreDeletedAtTheStart()
        {
            // Log files are named by day as yyyyMMdd.log; a file 30 days old is deleted and one 29
            // days old is kept.
            string old = Log.LogDirectory + DateTime.Today.AddDays(-30).ToString("yyyyMMdd") + ".log";
            string young = Log.LogDirectory + DateTime.Today.AddDays(-29).ToString("yyyyMMdd") + ".log";
            File.WriteAllText(old, "");
            File.WriteAllText(young, "");
            Log.DeleteLog();
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(young));
            File.Delete(young);
        }

        [Fact]
        public void CloseSecondScreenClosesItsWindow()
        {
            Form back = App.frmBack;
            ProgramFixture.Wait(() => back.Visible);
            program.External.closeSecondScreen();
            // browserBackObj is cleared before closeSecondScreen returns, while the form itself is
            // disposed later.
            Assert.Null(App.browserBackObj);
            ProgramFixture.Wait(() => back.IsDisposed);
            // Back to the state the other tests need: a second screen, as Showform makes it.
            App.frmShow.Invoke(new Action(() =>
            {
                App.frmBack = new FormBack(App.secondaryScreen);
                App.frmBack.Show();
            }));
            // The new FormBack sets browserBackObj once it has built its browser, so the test
            // waits for that before the next test runs.
            ProgramFixture.Wait(() => App.browserBackObj != null);
        }

        /// <summary>
        /// Writes the login token, uid and sid into settings and resends the start-up data so open
        /// pages see the new user.
        /// </summary>
        void SetUser(string token, string uid, string sid)
        {
            program.Sqlite.ExecuteSql($"replace into settings (key, value) values ('usertoken', '{token}'), ('useruid', '{uid}'), ('usersid', '{sid}')");
            program.External.reSendToWebBrowser();
        }
    }
}
