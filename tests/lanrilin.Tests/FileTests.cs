/*
 * Checks how the program fetches files from the backend replacement and serves them back through
 * its local scheme: posters, second-screen ads, saved images and plain downloads. Serve places a
 * file under BackendData/files, where the backend answers at Backend + "/" + path, and records it
 * so Dispose deletes it after each test. Handle and Local build the program's scheme handler and
 * run ProcessRequest directly, so the local scheme is checked without a browser. Each test undoes
 * its own rows and files in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using lanrilin.Controls;
using lanrilin.EventHandlers;
using lanrilin.Files;
using Newtonsoft.Json;
using POS.Core.Model;
using Xunit;

namespace lanrilin.Tests
{
    /// <summary>Posters, second-screen ads, saved images and downloads: fetched from the backend replacement, served back locally.</summary>
    [Collection("program")]
    public class FileTests : IDisposable
    {
        readonly ProgramFixture program;
        /// <summary>
        /// A 4x4 red PNG shared by the tests; the saved-image test checks a pixel of it for red.
        /// </summary>
        readonly byte[] png = Png(Color.Red);
        readonly List<string> served = new List<string>();

        public FileTests(ProgramFixture program) { this.program = program; }

        public void Dispose() => served.ForEach(File.Delete);

        [Fact]
        public void PostersInTheirDateWindowComeBackLocalWithTheirImagesDownloaded()
        {
            string[] names = { "net-p1.png", "net-p0.png" };
            foreach (string name in names) Serve("posters/" + name, png);
            // net-p1 runs from yesterday to tomorrow and net-p0 ended yesterday, so only net-p1 is
            // inside its date window.
            program.Sqlite.ExecuteSql("insert into poster (img, change_time, orderIndex, url, start_date, end_date) values "
                + "('" + Backend + "/posters/net-p1.png', 1, 1, 'net-poster', datetime('now', 'localtime', '-1 day'), datetime('now', 'localtime', '+1 day')), "
                + "('" + Backend + "/posters/net-p0.png', 1, 2, 'net-poster', datetime('now', 'localtime', '-2 day'), datetime('now', 'localtime', '-1 day'))");
            try
            {
                var done = new Callback();
                program.External.getPoster(done);
                // Assert.Single fails unless exactly one poster with url net-poster comes back,
                // which rules out the expired one.
                Poster poster = Assert.Single(JsonConvert.DeserializeObject<List<Poster>>((string)done.Next()[0]), p => p.url == "net-poster");
                Assert.Equal(Backend + "/posters/net-p1.png", poster.remoteImg);
                // remoteImg keeps the backend URL while img points under LocalPosterDir, and only
                // the live poster's image is downloaded into FileDir.
                Assert.Equal(Configs.LocalPosterDir + "net-p1.png", poster.img);
                Assert.Equal(png, File.ReadAllBytes(Path.Combine(Configs.FileDir, "net-p1.png")));
                Assert.False(File.Exists(Path.Combine(Configs.FileDir, "net-p0.png")));
                Assert.Equal(png, Local(poster.img));
            }
            finally
            {
                program.Sqlite.ExecuteSql("delete from poster where url = 'net-poster'");
                foreach (string name in names) File.Delete(Path.Combine(Configs.FileDir, name));
            }
        }

        [Fact]
        public void SecondScreenAdsAreDownloadedTheirPagesWrittenAndPlayedInTurn()
        {
            Assert.NotNull(App.browserBackObj);
            // The original rows are kept so finally can put each path and is_default back.
            DataTable ads = SQLiteHelper.ExecuteDataTable("select id, picture_path_pc, is_default from advertisements where is_deleted = 0");
            Assert.NotEmpty(ads.Rows);
            var ids = ads.Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            foreach (string id in ids) Serve("ads/net-ad" + id + ".png", png);
            // With show_ad unset (shown), the shop's own ads (is_default 0) are played.
            program.Sqlite.ExecuteSql("update advertisements set is_default = 0, picture_path_pc = '" + Backend + "/ads/net-ad' || id || '.png'");
            try
            {
                program.External.reloadAd();
                // reloadAd writes one html page per ad into CacheDir; the wait ends when every
                // page exists.
                ProgramFixture.Wait(() => ids.All(id => File.Exists(Path.Combine(Configs.CacheDir, "net-ad" + id + ".html"))));
                foreach (string id in ids)
                {
                    Assert.Equal(png, File.ReadAllBytes(Path.Combine(Configs.CacheDir, "net-ad" + id + ".png")));
                    // The page names its image relatively, so it loads from the same cache folder.
                    Assert.Contains("src='net-ad" + id + ".png'", File.ReadAllText(Path.Combine(Configs.CacheDir, "net-ad" + id + ".html")));
                }
                // Found by position: the first control inside the first control of Panel1 in
                // frmBack's first SplitContainer.
                var player = (ChromiumWebBrowser)App.frmBack.Controls.OfType<SplitContainer>().First().Panel1.Controls[0].Controls[0];
                ProgramFixture.Wait(() => player.Address.Contains("net-ad" + ids[0] + ".html"));
                // Needs at least two ad rows; the longer 20 second wait leaves room for the player
                // to move on to the second ad.
                ProgramFixture.Wait(() => player.Address.Contains("net-ad" + ids[1] + ".html"), 20);
            }
            finally
            {
                foreach (DataRow row in ads.Rows) program.Sqlite.ExecuteSql("update advertisements set picture_path_pc = '" + row[1] + "', is_default = " + row[2] + " where id = " + row[0]);
                foreach (string file in Directory.GetFiles(Configs.CacheDir, "net-ad*")) File.Delete(file);
                program.External.reloadAd();
                // Waits until the reloaded playlist has no net-ad entries, so later tests see the
                // shop's own ads.
                ProgramFixture.Wait(() => UserHelper.advert.ADItems.All(a => !a.Url.Contains("net-ad")));
            }
        }

        [Fact]
        public void SavedImageComesBackThroughTheLocalSchemeAndBadDataFails()
        {
            string file = Path.Combine(ProgramFixture.Dir, Configs.LogoDir, "logo.png");
            // null records that there was no logo, so finally deletes the file instead of
            // rewriting it.
            byte[] before = File.Exists(file) ? File.ReadAllBytes(file) : null;
            Callback ok = new Callback(), fail = new Callback();
            try
            {
                program.External.saveImage("logo", "data:image/png;base64," + Convert.ToBase64String(png), ok, fail);
                string url = (string)ok.Next()[0];
                // The saved image comes back as a local-scheme URL ending in a query of 32
                // hexadecimal digits.
                Assert.Matches(@"^https://www\.posvendor\.example/local/logo/logo\.png\?[0-9a-f]{32}$", url);
                using (var image = new Bitmap(new MemoryStream(Local(url))))
                {
                    Assert.Equal(Color.Red.ToArgb(), image.GetPixel(1, 1).ToArgb());
                }
                program.External.saveImage("logo", "data:image/png;base64,bm90IGFuIGltYWdl", ok, fail);
                // Data that is not a valid image reaches the failure callback, and the logo from
                // the previous save stays.
                Assert.NotNull(fail.Next()[0]);
                Assert.True(File.Exists(file));
                // A missing file under local/logo gets status 404 from the handler.
                Assert.Equal(404, Handle(Configs.Scheme + "://" + Configs.DomainName + "/local/logo/none.png").StatusCode);
            }
            finally
            {
                if (before == null) File.Delete(file); else File.WriteAllBytes(file, before);
            }
        }

        [Fact]
        public void DownloadFileReplacesTheFileOnlyWhenTheDownloadSucceeds()
        {
            string folder = Path.Combine(ProgramFixture.Dir, "net-download"), file = Path.Combine(folder, "file.txt");
            Serve("dl/net-new.txt", new byte[] { 1, 2, 3 });
            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(file, "old");
                Assert.Equal(EDownLoadState.Failed, FileManager.DownloadFile(Backend + "/dl/net-missing.txt", file));
                Assert.Equal("old", File.ReadAllText(file));
                // A failed download leaves the old file as it was and no .tmp file beside it.
                Assert.False(File.Exists(file + ".tmp"));
                Assert.Equal(EDownLoadState.Success, FileManager.DownloadFile(Backend + "/dl/net-new.txt", file));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        static string Backend => App.Config.HttpUrl;

        /// <summary>A plain file that the backend replacement serves at Backend + "/" + path (removed after the test).</summary>
        void Serve(string path, byte[] content)
        {
            string file = Path.Combine(ProgramFixture.BackendData, "files", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            served.Add(file);
        }

        static byte[] Png(Color color)
        {
            using (var image = new Bitmap(4, 4))
            using (var memory = new MemoryStream())
            {
                // The Graphics object is disposed before Save, so the fill is done when the PNG is
                // written.
                using (var graphics = Graphics.FromImage(image)) graphics.Clear(color);
                image.Save(memory, ImageFormat.Png);
                return memory.ToArray();
            }
        }

        /// <summary>The local scheme's handler (the factory that CefHelper registers) after it processed url.</summary>
        static IResourceHandler Handle(string url)
        {
            // Only the request's URL is set; the browser and frame arguments are null.
            IResourceHandler handler = new ResourceSchemeHandlerFactory().Create(null, null, ResourceSchemeHandlerFactory.SchemeName, new Request { Url = url });
            handler.ProcessRequest(new Request { Url = url });
            return handler;
        }

        static byte[] Local(string url)
        {
            IResourceHandler handler = Handle(url);
            // Checked before reading so a missing file fails here rather than on a null stream.
            Assert.Equal(200, handler.StatusCode);
            using (Stream stream = handler.Stream)
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Carries only a URL, which is all that Handle sets on a request.
        /// </summary>
        class Request : IRequest
        {
            public string Url { get; set; }
        }
    }
}
