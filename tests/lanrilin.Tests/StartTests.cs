using System;
using System.IO;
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
            Assert.True(File.Exists(Log.LogDirectory + DateTime.Today.ToString("yyyyMMdd") + ".log"));
        }
    }
}
