/*
 * Checks SQLiteHelper.OpenDatabase on a missing data.db, on one stamped with an older version, and
 * on one whose upgrade fails. OldDatabase writes the bundled template over data.db, runs setup SQL
 * and stamps the version, so OpenDatabase runs the upgrade steps that follow it. Dispose deletes
 * data.db and opens it again, which leaves a newly created database for the next test.
 */
using System;
using System.IO;
using lanrilin.Controls;
using POS.Core.Properties;
using Xunit;

namespace lanrilin.Tests
{
    [Collection("program")]
    public class DatabaseTests : IDisposable
    {
        public DatabaseTests(ProgramFixture program) { }

        /// <summary>
        /// Convert.ToString turns a null or DBNull result into an empty string, so a missing value
        /// compares as "".
        /// </summary>
        static string Scalar(string sql) => Convert.ToString(SQLiteHelper.ExecuteScalar(sql));

        /// <summary>Replaces data.db by the template database at an older version, as an old install has it.</summary>
        static void OldDatabase(string version, params string[] steps)
        {
            // The file is overwritten in place; the steps and the version stamp then go through
            // SQLiteHelper's normal calls.
            File.WriteAllBytes(SQLiteHelper.FullPath, Resources.data);
            foreach (string sql in steps) SQLiteHelper.ExecuteNonQuery(sql);
            SQLiteHelper.SetSettingByKey("version", version);
        }

        [Fact]
        public void NewDatabaseIsStampedAndHoldsTheStartUpData()
        {
            // Without a file, OpenDatabase creates the database and fills in the version,
            // show_novice, the built-in goods and two ads.
            File.Delete(SQLiteHelper.FullPath);
            SQLiteHelper.OpenDatabase();
            Assert.Equal(Configs.Version, SQLiteHelper.GetSettingByKey("version"));
            Assert.Equal("1", SQLiteHelper.GetSettingByKey("show_novice"));
            Assert.Equal("直接收款", UserHelper.goods_zjsk[0].name);
            Assert.Equal(2, SQLiteHelper.ExecuteDataTable(SQLiteHelper.sql_advert).Rows.Count);
        }

        [Fact]
        public void OlderDatabaseIsUpgradedAndStamped()
        {
            // The dropped column lets the upgrade add it again with defaults containing "reduce";
            // the synced row shows the upgrade resets is_synced to 0.
            OldDatabase("1.9.0.0", "alter table storeinfo drop column discount_settings",
                "insert into storeinfo (guid, name, is_synced, fingerprint) values ('g1', 'shop', 1, 'store1')");
            SQLiteHelper.OpenDatabase();
            Assert.Equal(Configs.Version, SQLiteHelper.GetSettingByKey("version"));
            Assert.Contains("\"reduce\"", Scalar("select discount_settings from storeinfo"));
            Assert.Equal("0", Scalar("select is_synced from storeinfo"));
            Assert.Equal("1", Scalar("select count(*) from goods where name='散装瓜子'"));
            Assert.Equal("shop", UserHelper.storeinfo[0].name);
        }

        [Fact]
        public void FailingUpgradeStepRollsBackAndKeepsTheOldVersion()
        {
            // The template already has storeinfo.discount_settings, so the 1.10 step's ALTER fails.
            OldDatabase("1.9.0.0");
            // ThrowsAny accepts any exception type, since only the failure itself matters.
            Assert.ThrowsAny<Exception>(() => SQLiteHelper.OpenDatabase());
            Assert.Equal("1.9.0.0", SQLiteHelper.GetSettingByKey("version"));
            // The goods row added by a later upgrade step is missing too, so the steps are undone
            // together with the version.
            Assert.Equal("0", Scalar("select count(*) from goods where name='散装瓜子'"));
        }

        public void Dispose()
        {
            File.Delete(SQLiteHelper.FullPath);
            SQLiteHelper.OpenDatabase();
        }
    }
}
