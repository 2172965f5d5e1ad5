/*
 * Checks the state the program reaches at start-up. A separate collection, ordered to run last on
 * the same program, checks that closing the main form ends the entry point.
 */
using System;
using System.IO;
using System.Windows.Forms;
using lanrilin.Browser;
using lanrilin.Controls;
using Xunit;

namespace lanrilin.Tests
{
    [Collection("program")]
    public class StartTests
    {
        readonly ProgramFixture program;

        public StartTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void StartsWithDatabaseMainBrowserAndTodaysLog()
        {
            Assert.True(App.frmShow.Visible);
            Assert.IsType<Notify>(program.External);
            Assert.IsType<SQLitePlugin>(program.Sqlite);
            Assert.Equal(Configs.Version, SQLiteHelper.GetSettingByKey("version"));
            // The program writes a log file named for today during start-up.
            Assert.True(File.Exists(Log.LogDirectory + DateTime.Today.ToString("yyyyMMdd") + ".log"));
        }

        [Fact]
        public void TheLoadedMainPageCoversTheSplashLogo()
        {
            // No shop page beside the exe: the error page is what loads.
            ProgramFixture.Wait(() => App.browserShowObj.browser.Html != null);
            Control panel = App.browserShowObj.browser.Parent;
            // The browser's panel has to fill the whole client area and sit at index 0, the front
            // of the z-order, so that it hides the logo.
            ProgramFixture.Wait(() => panel.Bounds == App.frmShow.ClientRectangle);
            Assert.Equal(0, App.frmShow.Controls.GetChildIndex(panel));
        }
    }

    /// <summary>
    /// The orderer sorts "program end" after "program", so this runs once all other tests have
    /// finished.
    /// </summary>
    [Collection("program end")]
    public class EndTests
    {
        readonly ProgramFixture program;

        public EndTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void CloseMainFormEndsTheProgram()
        {
            program.External.hideControlBox();
            program.External.CloseMainForm();
            Assert.True(ProgramFixture.EntryThread.Join(20000), "the entry point did not return");
            // Hiding the control box first shows that CloseMainForm brings it back while closing.
            Assert.True(App.frmShow.ControlBox);
            Assert.Null(App.browserBackObj);
        }
    }
}
