/*
 * Checks two paths of the program's main ChromiumWebBrowser: its custom scheme serving files from
 * the base directory, with an error page for a missing file, and downloads handled by the
 * program's DownloadHandler. Each test writes its file under ProgramFixture.Dir and deletes it in
 * a finally block.
 */
using System.IO;
using CefSharp;
using CefSharp.WinForms;
using lanrilin.Browser;
using Xunit;

namespace lanrilin.Tests
{
    [Collection("program")]
    public class BrowserTests
    {
        /// <summary>
        /// Taking the fixture makes xUnit start the program before these tests; no reference is
        /// kept.
        /// </summary>
        public BrowserTests(ProgramFixture program) { }

        [Fact]
        public void LocalSchemeServesBaseDirectoryFilesAndShowsTheErrorPageForMissingOnes()
        {
            ChromiumWebBrowser browser = App.browserShowObj.browser;
            string address = browser.Address;
            File.WriteAllText(Path.Combine(ProgramFixture.Dir, "scheme-test.html"), "<p>served locally</p>");
            try
            {
                // The ?x=1 query is there to show it does not stop the path from mapping to the
                // file.
                browser.Load(Configs.Scheme + "://" + Configs.DomainName + "/scheme-test.html?x=1");
                ProgramFixture.Wait(() => browser.Html == "<p>served locally</p>");

                browser.Load(Configs.LocalPosterDir + "missing.png");
                // A missing file gives the error page; its home-page link text and the missing
                // file's name are asserted.
                ProgramFixture.Wait(() => browser.Html != null && browser.Html.Contains("打开系统首页"));
                Assert.Contains("missing.png", browser.Html);
            }
            finally
            {
                File.Delete(Path.Combine(ProgramFixture.Dir, "scheme-test.html"));
                // Loading the saved address puts the page back for the tests that run after this
                // one.
                browser.Load(address);
            }
        }

        [Fact]
        public void DownloadsGoThroughTheDownloadHandler()
        {
            ChromiumWebBrowser browser = App.browserShowObj.browser;
            var handler = (DownloadHandler)browser.DownloadHandler;
            DownloadItem started = null, updated = null;
            handler.OnBeforeDownloadFired += (sender, item) => started = item;
            handler.OnDownloadUpdatedFired += (sender, item) => updated = item;
            File.WriteAllText(Path.Combine(ProgramFixture.Dir, "report.csv"), "a,b");
            try
            {
                browser.StartDownload(Configs.Scheme + "://" + Configs.DomainName + "/report.csv");
                Assert.Equal("report.csv", started.SuggestedFileName);
                Assert.True(updated.IsComplete);
                Assert.Equal("a,b", File.ReadAllText(updated.FullPath));
                // The completed item's FullPath is where the file landed, so that copy is removed
                // too.
                File.Delete(updated.FullPath);
            }
            finally
            {
                File.Delete(Path.Combine(ProgramFixture.Dir, "report.csv"));
            }
        }
    }
}
