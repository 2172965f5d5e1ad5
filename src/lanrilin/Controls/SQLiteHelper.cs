/*
 * Keeps a local SQLite database beside the application: it creates the database from an embedded
 * resource, upgrades its schema at startup, and runs queries and commands against it. OpenDatabase
 * drives startup. InitData writes the embedded image when the working file is missing or empty.
 * UpdateData compares the stored version with Configs.Version and, when they differ, collects
 * upgrade statements and applies them in one transaction. GetInitData then hands the settings,
 * clerks, store and one goods row to UserHelper. Every execute helper opens and disposes its own
 * connection, so calls share only the static SQL strings and path properties. All helpers target
 * the .db file unless a connection string is passed to ExecuteDataTable.
 */
using Newtonsoft.Json.Linq;
using POS.Core.Model;
using POS.Core.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace lanrilin.Controls
{
    /// <summary>
    /// SQLite插入、查询帮助类
    /// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// 数据库名称（不需要后缀）
        /// </summary>
        private static readonly string databaseName = "data";

        /// <summary>
        /// 读取文件所在目录
        /// </summary>
        public static readonly string directory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Used twice: UpdateData reads the stored version through it, and it is the first entry of
        /// sqllist, so the first table GetInitData passes on holds the settings rows.
        /// </summary>
        public static string sql_setting = "select key,value,remark from settings";

        /// <summary>
        /// Returns advertisements that are not deleted, each with the HTML of its template and its
        /// picture column renamed to url. The inner join drops any advertisement whose template_id
        /// has no matching templates row.
        /// </summary>
        public static string sql_advert = "select ad.id,ad.picture_path_pc url,ad.comments,tem.html,ad.is_default\r\n            from advertisements ad \r\n\t\t\tinner join templates tem \r\n\t\t\ton ad.template_id = tem.template_id \r\n\t\t\twhere ad.is_deleted = 0\r\n            \r\n        ";

        public static List<string> sqllist = new List<string>()
        {
            sql_setting,
            "select * from clerks",
            "select id ,guid,name,addr,industry,contacter,tel,phone,qq,wechat,createtime,revisetime,is_deleted,is_synced,fingerprint,discount_settings from storeinfo;",
            "select * from goods where name='直接收款';"
        };

        /// <summary>
        /// Returns only posters that are not deleted and whose start_date to end_date range
        /// contains the current local time, with both ends inclusive, in ascending orderIndex order
        /// and with camel-case column aliases.
        /// </summary>
        internal static string sql_poster = "select id, img as remoteImg,change_time as changeTime,orderIndex,url\r\n            from poster\r\n            where is_del = 0\r\n            and start_date <= datetime('now', 'localtime')\r\n            and datetime('now','localtime') <= end_date\r\n            order by orderIndex asc;";

        /// <summary>
        /// 参数列表
        /// </summary>
        public List<string> ParameterList { get; set; }

        /// <summary>
        /// Working database: the base directory joined directly with "data.db". This relies on
        /// BaseDirectory ending with a directory separator.
        /// </summary>
        public static string FullPath
        {
            get { return directory + databaseName + ".db"; }
        }

        /// <summary>
        /// Reference copy "data.sqlite". UpdateData overwrites it from the embedded resource and
        /// reads its upgradelist table. Nothing in this class writes application data to it.
        /// </summary>
        private static string SqlitePath
        {
            get
            {
                return directory + databaseName + ".sqlite";
            }
        }

        /// <summary>
        /// db数据库连接字符串
        /// </summary>
        public static string ConnectionString
        {
            // Default connection string for every helper here, so all reads and writes go to the
            // .db file unless ExecuteDataTable is given another string.
            get { return string.Format("Data source={0};Version=3;", FullPath); }
        }

        public static string BaseConnectionString
        {
            // Used only in UpdateData to read upgradelist from the freshly written reference copy.
            get { return string.Format("Data source={0};Version=3;", SqlitePath); }
        }


        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="dbName">库名</param>
        public static void CreateDB(string dbName)
        {
            // A null or empty name creates nothing. A file created here has zero length, and
            // FileSize reports zero length the same as a missing file.
            if (!string.IsNullOrEmpty(dbName))
            {
                SQLiteConnection.CreateFile(dbName);
            }
        }

        public static long FileSize()
        {
            // Size of the working database. Callers treat 0 as no usable database yet.
            return FileSize(FullPath);
        }

        /// <summary>
        /// Returns the length in bytes, or 0 both when the file does not exist and when reading its
        /// information throws. Callers therefore cannot tell an empty file from a missing or
        /// unreadable one.
        /// </summary>
        public static long FileSize(string filePath)
        {
            try
            {
                if (!File.Exists(filePath)) return 0;

                FileInfo fileInfo = new FileInfo(filePath);

                return fileInfo.Length;

            }
            catch (Exception e)
            {
                // The error is logged and swallowed, and the 0 below makes callers treat the
                // database as absent.
                Log.WriterExceptionLog(e.Message);

                return 0;
            }

        }

        #region 初始化

        /// <summary>
        /// The order is required. InitData must produce the file before UpdateData reads its
        /// settings, and GetInitData must come last so its queries see upgraded columns.
        /// </summary>
        public static void OpenDatabase()
        {
            Log.WriterNormalLog("数据初始化......");

            // On a first run this writes a fresh copy and stores the current version. UpdateData
            // then finds the versions equal and returns at once.
            InitData(FullPath);

            UpdateData();

            GetInitData();
        }

        /// <summary>
        /// Runs the full startup only when the working file is missing or empty. An existing
        /// database is neither upgraded nor loaded through this overload.
        /// </summary>
        public static void OpenDatabase(string dbName, string password = "", int dbVersion = 3)
        {
            if (FileSize(FullPath) == 0)
            {
                OpenDatabase();
            }
        }

        /// <summary>
        /// 初始化用户、网店信息
        /// </summary>
        public static void GetInitData()
        {
            try
            {
                // Produces one command such as "select key,value,remark from settings;select *
                // from clerks;...". Each select becomes its own table in the DataSet.
                DataSet ds = ExecuteDataSet(string.Join(";", sqllist.ToArray()));

                // Any failure in the query or in UserHelper.InitData is only logged, so startup
                // goes on without this data.
                UserHelper.InitData(ds);
            }
            catch (Exception e)
            {
                Log.WriterExceptionLog(e.Message);
            }
        }

        #endregion

        #region 数据库升级

        /// <summary>
        /// 更新版本,同时更新上传记录表的文件名称列
        /// </summary>
        public static void UpdateData()
        {
            // Used when settings holds no version. Every threshold is then greater, so all
            // version-guarded steps in getOldVersion apply.
            string preVersion = "0.0.0.0";

            DataTable dt = ExecuteDataTable(sql_setting);

            SettingInfo info = new SettingInfo(dt);

            if (!string.IsNullOrEmpty(info.setting.version))
            {
                preVersion = info.setting.version;
            }

            // This is an exact string comparison. Any difference, including a stored version newer
            // than the running one, goes on to the upgrade.
            if (preVersion.Equals(Configs.Version)) return;

            // Overwrites the reference copy with over set to true, which skips InitData's version
            // write. That write always targets the working database and would mark it current
            // before any step had run.
            InitData(SqlitePath, true);

            List<string> extraSql = new List<string>();

            if (VerCompare("1.10.0.0", preVersion)) extraSql = getOldVersion(preVersion);

            string verstr = String.Join(".", Array.ConvertAll(preVersion.Split('.'), s => s.PadLeft(4, '0')));
            // The >= includes rows tagged with the stored version itself. The rows are read from
            // the reference copy, but the statements later run against the working database.
            DataTable ut = ExecuteDataTable("select sql from main.upgradelist where version>='" + verstr + "'", BaseConnectionString);

            foreach (DataRow dr in ut.Rows)
            {
                string sql = dr["sql"].ToString();
                // Blank sql values are skipped, so empty rows add no step.
                if (!string.IsNullOrEmpty(sql)) extraSql.Add(sql);
            }

            // The version is written last, in the same transaction as every upgrade step. If any
            // step throws, all are rolled back and the stored version stays old, so the whole
            // upgrade runs again on the next start.
            extraSql.Add(string.Format("replace into settings (key, value, remark) values ('version', '{0}', '版本号')", Configs.Version));
            // All steps run in one transaction on the working database. An exception from any step
            // propagates out of UpdateData and out of OpenDatabase.
            ExecuteNonQueryBatch(extraSql);
        }

        /// <summary>
        /// Builds the ordered steps for databases older than 1.10.0.0. Steps that cannot be
        /// repeated, such as ALTER TABLE and plain CREATE TABLE, sit behind a VerCompare guard. The
        /// unguarded ones use WHERE NOT EXISTS, IF NOT EXISTS or REPLACE so that running them again
        /// adds no duplicates.
        /// </summary>
        private static List<string> getOldVersion(string preversion)
        {
            List<string> extraSql = new List<string>();

            // This configured base URL is concatenated into the image paths of the default
            // advertisements below.
            string HttpUrl = App.Config.HttpUrl;
            // Each account is inserted only when no row with that name exists, so reruns do not
            // duplicate it. The three accounts use in_out values 6, 7 and 8.
            extraSql.Add("INSERT INTO accounts (\"name\", in_out, createtime, fingerprint) SELECT '会员卡', 6, '2000-01-01 00:00:00', '920a797d51c97d1ffa1f5a0c492196a9' WHERE NOT EXISTS (SELECT 1 FROM accounts WHERE name='会员卡');");
            extraSql.Add("INSERT INTO accounts (\"name\", in_out, createtime, fingerprint) SELECT '微信(扫码付)', 7, '2000-01-01 00:00:00', 'd95816089e08b0829ce6cea87d1872d0' WHERE NOT EXISTS (SELECT 1 FROM accounts WHERE name='微信(扫码付)');");
            extraSql.Add("INSERT INTO accounts (\"name\", in_out, createtime, fingerprint) SELECT '支付宝(扫码付)', 8, '2000-01-01 00:00:00', '2697a5e3a8661048075bc86f8374e2a8' WHERE NOT EXISTS (SELECT 1 FROM accounts WHERE name='支付宝(扫码付)');");

            // Unlike the accounts, this goods row is guarded by its fingerprint rather than its
            // name.
            extraSql.Add("INSERT INTO \"main\".\"goods\" (\"name\",\"pinyin\",\"code\",\"supplier_id\",\"unit_id\",\"type_id\",\"pur_price\",\"sale_price\",\"vip_price\",\"cur_stock\",\"init_stock\",\"init_price\",\"init_amt\",\"min_stock\",\"max_stock\",\"has_image\",\"createtime\",\"revisetime\",\"is_deleted\",\"is_synced\",\"fingerprint\") select '散装瓜子', '散装瓜子', '2200020000006', 0, 21, 3, 0, 15, 0, 0, 0, 0, 0, 0, 0, 0, '2000-01-01 00:00:00.000', '2000-01-01 00:00:00.000', 0, 1, 'e834481a87e10a225bdfa04511a1b2a1' where not exists(select 1 from \"main\".\"goods\" where \"fingerprint\"='e834481a87e10a225bdfa04511a1b2a1');");

            if (VerCompare("1.2.3.0417", preversion))
            {
                // SQLite's ALTER TABLE ADD has no IF NOT EXISTS form, so this line depends on the
                // guard to run only once.
                extraSql.Add("ALTER TABLE types ADD sortno INTEGER;");
            }

            //版本 1.2.4.0423
            if (VerCompare("1.2.4.0423", preversion))
            {
                extraSql.Add("ALTER TABLE sales ADD vipid INTEGER;");
                extraSql.Add("ALTER TABLE sales ADD vipname TEXT;");
                extraSql.Add("ALTER TABLE sales ADD vipmobile TEXT;");
            }

            // Created unconditionally but with IF NOT EXISTS, so it runs harmlessly on every
            // upgrade from below 1.10.0.0.
            extraSql.Add(@"create table if not exists ""advertisements""
                (
                    ""id""          integer primary key autoincrement,
                    ""template_id""  integer   not null,
                    ""picture_path_pc"" text      not null,
                    ""picture_path_mobile"" text      not null,
                    ""comments""     text,
                    ""start_time""   timestamp not null default (datetime('now', 'localtime')),
                    ""end_time""     timestamp,
                    ""is_deleted""   integer   not null default 0,
                    ""is_synced""    integer   not null default 0,
                    ""createtime""   timestamp          default (datetime('now', 'localtime')),
                    ""revisetime""   timestamp          default '2000-01-01 00:00:00',
                    ""fingerprint""  text      not null default '',
                    ""is_default""   integer   not null default 0
                );");
            // Both default ads point at template_id 3, and each is inserted at most once, keyed by
            // its fingerprint.
            extraSql.Add(@"insert into advertisements(template_id,picture_path_pc,picture_path_mobile,fingerprint,is_default) select 3,'" + HttpUrl + @"/upload/ads/common/ad1.png','" + HttpUrl + @"/upload/ads/common/ad1.png','4a2363dc34a9bd544a03aca09fa77fcd',1 where not exists (select 1 from advertisements where fingerprint='4a2363dc34a9bd544a03aca09fa77fcd')");
            extraSql.Add(@"insert into advertisements(template_id,picture_path_pc,picture_path_mobile,fingerprint,is_default) select 3,'" + HttpUrl + @"/upload/ads/common/ad2.png','" + HttpUrl + @"/upload/ads/common/ad2.png','f81532c866e91673edaa77762ea450a6',1 where not exists (select 1 from advertisements where fingerprint='f81532c866e91673edaa77762ea450a6')");

            // When this table starts empty, the three inserts below get ids 1, 2 and 3. The third
            // one, the bare image template, is then the template_id 3 that the default ads refer
            // to.
            extraSql.Add(@"create table if not exists ""templates""
                (
                    ""template_id"" integer primary key autoincrement,
                    ""html"" text not null,
                    ""is_deleted""  int       default 0 not null,
                    ""is_synced""   int       default 0 not null,
                    ""createtime"" timestamp default (datetime('now', 'localtime')),
                    ""revisetime"" timestamp default '2000-01-01 00:00:00',
                    ""fingerprint"" text      default '' not null,
                    ""is_default""   integer   not null default 0
                );");
            // The HTML is wrapped in double quotes inside the SQL. SQLite accepts a double-quoted
            // token as a string literal when it does not name a column, which lets the single
            // quotes inside the HTML stand unescaped.
            extraSql.Add(@"insert into templates(html,fingerprint,is_default) select ""<div class='slide-show'><div class='slide-img'><img src='{picture_path}' /></div><p>{comments}</p></div>"",'fb9944f8cda14b1d335b92753ed466a6',1 where not exists (select 1 from templates where fingerprint='fb9944f8cda14b1d335b92753ed466a6')");
            extraSql.Add(@"insert into templates(html,fingerprint,is_default) select ""<div class='ad2_container'><img src='{picture_path}' style='width:100%;height:100%;' /><div class='ellipse'><div><p>{comments}</p></div></div></div>"",'b39a980c23040523ea9743ef9dcd1fa9',1 where not exists (select 1 from templates where fingerprint='b39a980c23040523ea9743ef9dcd1fa9')");
            extraSql.Add(@"insert into templates(html,fingerprint,is_default) select ""<img src='{picture_path}' style='width:100%;height:100%;' />"",'3a3a66bcf009e7a622b4773704599f11',1 where not exists (select 1 from templates where fingerprint='3a3a66bcf009e7a622b4773704599f11')");

            // Both statements here have no IF NOT EXISTS guard, so only the version check stops
            // them from failing on a database that already has them.
            if (VerCompare("1.4.0.0731", preversion))
            {
                extraSql.Add(@"ALTER TABLE sale_items ADD item_disc REAL DEFAULT 1;");

                extraSql.Add(@"CREATE TABLE record_bills (
	                    id integer PRIMARY KEY AUTOINCREMENT,
	                    info text,
	                    createtime timestamp DEFAULT (datetime('now', 'localtime')),
	                    revisetime timestamp DEFAULT (datetime('now', 'localtime'))
                    );");
            }

            if (VerCompare("1.4.1.0828", preversion))
            {
                // The indexes speed up lookups by fingerprint on sales and goods, and IF NOT
                // EXISTS makes them repeatable.
                extraSql.Add("CREATE INDEX IF NOT EXISTS idx$sales$fingerprint ON sales(fingerprint);");
                extraSql.Add("CREATE INDEX IF NOT EXISTS idx$goods$fingerprint ON goods(fingerprint);");
            }

            if (VerCompare("1.6.0.0", preversion))
            {
                // These are plain ALTER statements guarded only by the version, like the others.
                extraSql.Add(@"ALTER TABLE clerks ADD COLUMN employee_number TEXT;");
                extraSql.Add(@"ALTER TABLE clerks ADD COLUMN password TEXT;");
            }

            // The shift history table is created unconditionally, with IF NOT EXISTS.
            extraSql.Add(@"CREATE TABLE if not exists ""shifthistories""(
                      ""id"" integer PRIMARY KEY AUTOINCREMENT,
                      ""uid"" integer,
                      ""employee_number"" text,
                      ""name"" text,
                      ""begin_date"" timestamp,
                      ""end_date"" timestamp,
                      ""sales_amt"" real,
                      ""pay_amt"" real,
                      ""vip_charge"" real,
                      ""cash_amt"" real,
                      ""remark"" text,
                      ""create_by"" text,
                      ""create_at"" timestamp default (datetime('now', 'localtime')),
                      ""revise_by"" text,
                      ""revise_at"" timestamp,
                      ""is_synced""    integer   not null default 0,
                      ""fingerprint""  text      not null default ''
                    ); ");

            // The steps up to the next guard apply only to databases stored before 1.7.0.0.
            if (VerCompare("1.7.0.0", preversion))
            {
                //suppliers
                extraSql.Add(@"ALTER TABLE suppliers ADD COLUMN remark TEXT;");
                extraSql.Add(@"ALTER TABLE suppliers ADD COLUMN create_by TEXT;");
                extraSql.Add(@"ALTER TABLE suppliers ADD COLUMN revise_by TEXT;");

                string domain = "https://www.pos-cloud.example";
                // The nested replace calls rewrite two old host prefixes in every stored image URL
                // to the configured domain. URLs with neither prefix are left unchanged.
                extraSql.Add("UPDATE \"main\".\"images\" SET \"url\" = \"replace\"(\"replace\"(\"url\", 'http://203.0.113.10', '" + domain + "'),'http://203.0.113.20','" + domain + "');");

                //库存盘点表添加类型字段
                extraSql.Add("ALTER TABLE inventories ADD COLUMN deal_type integer not null default 0;");

                //goods表添加首字母（主要应对输入汉语转换为首字母筛选）
                extraSql.Add("ALTER TABLE goods ADD first_letters TEXT default '';");

                // Several statements sit in one command text, and the command runs them in turn.
                // Each one matches goods by exact name, so renamed goods keep an empty
                // first_letters.
                extraSql.Add(@"update goods set first_letters='nfsqtrs550ml' where name='农夫山泉天然水550ml';update goods set first_letters='ydmtcxcw40lpz56g' where name='益达木糖醇香橙味40粒瓶装56g';update goods set first_letters='szgz' where name='散装瓜子';");
            }

            //添加新手引导标志
            extraSql.Add(@"replace into settings (key, value, remark) values ('show_novice', '1', '显示首页引导');");

            // Adds sync columns to record_bills and then fills them for existing rows.
            if (VerCompare("1.8.0.0", preversion))
            {
                //增加记录表字段
                extraSql.Add("ALTER TABLE record_bills ADD sync_at TIMESTAMP DEFAULT '2000-01-01 00:00:00';");
                extraSql.Add("ALTER TABLE record_bills ADD uid INTEGER;");
                extraSql.Add("ALTER TABLE record_bills ADD is_deleted INTEGER NOT NULL DEFAULT 0;");
                extraSql.Add("ALTER TABLE record_bills ADD is_synced INTEGER NOT NULL DEFAULT 0;");
                extraSql.Add("ALTER TABLE record_bills ADD fingerprint TEXT NOT NULL DEFAULT '';");

                // Gives every existing bill the uid of the clerk with the lowest id. With no
                // clerks the subquery yields NULL.
                extraSql.Add("update record_bills set uid=(select uid from clerks order by id limit 1);");
                // Builds a distinct fingerprint per row from the table name, the row id and
                // random(), for example "record_bills_5_-8123...".
                extraSql.Add("update record_bills set fingerprint=('record_bills' || '_' || id || '_'  || random());");

                //增加临时表，方便升级数据兼容
                extraSql.Add(@"create table if not exists tmp_goods(
                        id integer PRIMARY KEY AUTOINCREMENT,
                        name text NOT NULL,
                        pinyin text DEFAULT '',
                        code text DEFAULT '',
                        supplier_id integer DEFAULT 0,
                        unit_fingerprint text NOT NULL DEFAULT '',
                        type_fingerprint text NOT NULL DEFAULT '',
                        pur_price real DEFAULT 0.0,
                        sale_price real DEFAULT 0.0,
                        vip_price real DEFAULT 0.0, 
                        cur_stock real DEFAULT 0.0, 
                        init_stock real DEFAULT 0.0,
                        init_price real DEFAULT 0.0,
                        init_amt real DEFAULT 0.0,  
                        min_stock real DEFAULT 0.0, 
                        max_stock real DEFAULT 0.0, 
                        has_image integer DEFAULT 0,
                        createtime timestamp DEFAULT (datetime('now', 'localtime')),
                        revisetime timestamp DEFAULT '2000-01-01 00:00:00',
                        is_deleted integer DEFAULT 0,
                        fingerprint text NOT NULL DEFAULT '',
                        first_letters text DEFAULT ''
                    );");
                // Like the other tmp_ tables in this block, it links rows by fingerprint text
                // columns rather than integer ids. All of them use IF NOT EXISTS.
                extraSql.Add(@"create table if not exists tmp_images(
                        id integer PRIMARY KEY AUTOINCREMENT,
                        good_fingerprint text DEFAULT '',
                        url text DEFAULT '',
                        local_url text DEFAULT '',
                        createtime timestamp DEFAULT (datetime('now', 'localtime')),
                        revisetime timestamp DEFAULT '2000-01-01 00:00:00',
                        is_deleted integer DEFAULT 0,
                        fingerprint text NOT NULL DEFAULT ''
                    );");
                extraSql.Add(@"create table if not exists tmp_stock (
                        id integer primary key autoincrement,
                        fingerprint text default '' not null,
                        qty real DEFAULT 0.0
                    );");
                extraSql.Add(@"create table if not exists tmp_purchases (
                        id integer PRIMARY KEY AUTOINCREMENT,
                        uid integer NOT NULL DEFAULT 0,
                        opt_date date NOT NULL,
                        code text DEFAULT '',
                        in_out integer DEFAULT 1,
                        bill_amt real DEFAULT 0.0,
                        disc_amt real DEFAULT 0.0,
                        disc real DEFAULT 1,
                        pay_amt real DEFAULT 0.0,
                        owe_amt real DEFAULT 0.0,
                        remark text DEFAULT '',
                        supplier_fingerprint text NOT NULL DEFAULT '',
                        account_fingerprint text NOT NULL DEFAULT '',
                        createtime timestamp DEFAULT(datetime('now', 'localtime')),
                        revisetime timestamp DEFAULT '2000-01-01 00:00:00',
                        is_deleted integer DEFAULT 0,
                        fingerprint text NOT NULL DEFAULT ''
                    );");
                extraSql.Add(@"create table if not exists tmp_purchaseitems (
                        id integer primary key autoincrement,
                        pur_fingerprint text default '' not null,
                        good_fingerprint text default '' not null,
                        in_out integer default 1 not null,
                        oprice real default 0.0,
                        disc real default 1,
                        price real default 0.0,
                        qty real default 0.0,
                        amt real default 0.0,
                        remark text default '',
                        is_deleted integer default 0,
                        fingerprint text default '' not null
                    );");
                extraSql.Add(@"create table if not exists tmp_sales(
                        id integer PRIMARY KEY AUTOINCREMENT,
                        uid integer NOT NULL DEFAULT 0,
                        opt_date date NOT NULL,
                        code text DEFAULT '',
                        in_out integer DEFAULT 1,
                        supplier_fingerprint text NOT NULL DEFAULT '',
                        bill_amt real DEFAULT 0.0,
                        disc_amt real DEFAULT 0.0,
                        disc real DEFAULT 1,
                        pay_amt real DEFAULT 0.0,
                        owe_amt real DEFAULT 0.0,
                        change_amt real DEFAULT 0.0,
                        remark text DEFAULT '',
                        account_fingerprint text NOT NULL DEFAULT '',
                        createtime timestamp DEFAULT (datetime('now', 'localtime')),
                        revisetime timestamp DEFAULT '2000-01-01 00:00:00',
                        is_deleted integer DEFAULT 0,
                        fingerprint text NOT NULL DEFAULT '',
                        vipid INTEGER,
                        vipname TEXT,
                        vipmobile TEXT
                    );");
                extraSql.Add(@"create table if not exists tmp_saleitems (
                        id integer primary key autoincrement,
                        good_fingerprint text default '' not null,
                        in_out integer default 1 not null,
                        oprice real default 0.0,
                        disc real default 1,
                        price real default 0.0,
                        qty real default 0.0,
                        amt real default 0.0,
                        remark text default '',
                        is_deleted integer default 0,
                        fingerprint text default '' not null,
                        sale_fingerprint text default '1' not null,
                        item_disc real default 1
                    );");
                extraSql.Add(@"create table if not exists tmp_inventories(
                        id integer PRIMARY KEY AUTOINCREMENT,
                        uid integer NOT NULL DEFAULT 0,
                        opt_date date NOT NULL,
                        code text DEFAULT '',
                        account_qty real DEFAULT 0.0,
                        actual_qty real DEFAULT 0.0,
                        diff_qty real DEFAULT 0.0,
                        diff_amt real DEFAULT 0.0,
                        remark text DEFAULT '',
                        createtime timestamp DEFAULT (datetime('now', 'localtime')),
                        revisetime timestamp DEFAULT '2000-01-01 00:00:00',
                        is_deleted integer DEFAULT 0,
                        fingerprint text NOT NULL DEFAULT '',
                        deal_type integer DEFAULT 0
                    );");
                extraSql.Add(@"create table if not exists tmp_inventoryitems (
                        id integer primary key autoincrement,
                        good_fingerprint text default '' not null,
                        in_out integer default 1 not null,
                        account_qty real default 0.0,
                        actual_qty real default 0.0,
                        diff_qty real default 0.0,
                        price real default 0.0,
                        diff_amt real default 0.0,
                        remark text default '',
                        is_deleted integer default 0,
                        fingerprint text default '' not null,
                        inventory_fingerprint text default '1' not null
                    );");
                extraSql.Add(@"create table if not exists tmp_shifthistories(
                        uid integer,
                        employee_number text,
                        name text,
                        begin_date timestamp,
                        end_date timestamp,
                        sales_amt real,
                        pay_amt real,
                        vip_charge real,
                        cash_amt real,
                        remark text,
                        create_by text,
                        create_at timestamp default(datetime('now', 'localtime')),
                        revise_by text,
                        revise_at timestamp,
                        fingerprint text not null default ''
                    );");
                extraSql.Add(@"create table if not exists tmp_suppliers (
                        id integer primary key autoincrement,
                        name text not null,
                        contacter text default '',
                        tel text default '',
                        mobile text default '',
                        birthday text default '',
                        wechat text default '',
                        qq text default '',
                        mail text default '',
                        addr text default '',
                        postcode text default '',
                        init_amt real default 0.0,
                        cur_amt real default 0.0,
                        disc real default 1.0,
                        createtime timestamp default(datetime('now', 'localtime')),
                        revisetime timestamp default '2000-01-01 00:00:00',
                        is_deleted integer default 0,
                        fingerprint text not null default '',
                        remark text, 
                        create_by text, 
                        revise_by text
                    );");
                extraSql.Add(@"create table if not exists tmp_record_bills(
                        id integer primary key autoincrement,
                        info text,
                        createtime timestamp,
                        revisetime timestamp,
                        sync_at timestamp,
                        uid integer,
                        is_deleted integer default 0,
                        fingerprint text
                    );");
            }

            // getOldVersion is only called under this same condition, so this block always runs
            // here.
            if (VerCompare("1.10.0.0", preversion))
            {
                //让网店信息记录可以记录自定义配置
                extraSql.Add(@"alter table storeinfo add discount_settings text;");
                // Seeds preset discount and reduction values as JSON and sets is_synced back to 0.
                // The doubled quotes in the verbatim string become single double quotes in the
                // stored text.
                extraSql.Add(@"update storeinfo set is_synced=0, discount_settings=
                        '{""discount"":[{""number"":""9.8""},{""number"":""9.5""},{""number"":""9""},{""number"":""8.8""}],
                        ""reduce"":[{""number"":""0.5""},{""number"":""1""},{""number"":""5""},{""number"":""10""}]}';");
            }

            // UpdateData runs these steps in one transaction with the upgradelist rows and the
            // version, so a partly applied upgrade is never kept.
            return extraSql;
        }

        private static bool VerCompare(string this_version, string pre_version)
        {
            return new Version(this_version) > new Version(pre_version);
        }

        /// <summary>
        /// Writes the embedded database image to path when that file is missing or empty, or always
        /// when over is true. The single | evaluates FileSize even when over is already true.
        /// </summary>
        public static void InitData(string path, bool over = false)
        {
            if (FileSize(path) == 0 | over)
            {
                // FileMode.Create truncates an existing file, so when over is true the previous
                // contents are replaced completely.
                FileStream fs = new FileStream(path, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);
                bw.Write(Resources.data, 0, Resources.data.Length);
                // Both streams are closed before the write below opens the database through its
                // own connection.
                bw.Close();
                fs.Close();
                // Stores the current version so that the UpdateData call that follows in
                // OpenDatabase returns without upgrading. This write always goes to the working
                // database, whatever path was.
                if (!over) ExecuteNonQuery(string.Format("replace into settings (key, value, remark) values ('version', '{0}', '版本号')", Configs.Version));
            }
        }

        #endregion

        /// <summary>
        /// 更新设置
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <param name="remark">说明</param>
        /// <returns></returns>
        public static int SetSettingByKey(string key, string value, string remark = "")
        {
            // Null arguments are stored as empty strings. REPLACE overwrites an existing row only
            // if settings enforces uniqueness on key; the call returns the affected row count.
            return ExecuteNonQuery("replace into settings (key, value, remark) values (@key, @value, @remark);",
                new SQLiteParameter("@key", key ?? ""),
                new SQLiteParameter("@value", value ?? ""),
                new SQLiteParameter("@remark", remark ?? ""));
        }

        /// <summary>
        /// 获取设置项
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetSettingByKey(string key)
        {
            string val = "";
            // Returns "" without querying when the working file is missing or empty. A missing key
            // also yields "".
            if (FileSize() > 0)
            {
                object value = ExecuteScalar("select value from settings where key=@key;", new SQLiteParameter("@key", key ?? ""));
                // ExecuteScalar returns null when no row matches. A NULL value arrives as DBNull,
                // and its ToString gives "".
                if (value != null)
                {
                    val = value.ToString();
                }
            }

            return val;
        }

        /// <summary>
        /// 执行SQL, 增删改
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string sql)
        {
            int retVal = 0;
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = sql;
                    retVal = cmd.ExecuteNonQuery();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same as the public overload, but values go in through parameters. A null or empty array
        /// adds none.
        /// </summary>
        private static int ExecuteNonQuery(string sql, params SQLiteParameter[] parameters)
        {
            int retVal = 0;
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = sql;
                    if (parameters != null && parameters.Length > 0)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    retVal = cmd.ExecuteNonQuery();
                }
            }
            return retVal;
        }

        /// <summary>
        /// 执行SQL,带事务的
        /// </summary>
        /// <param name="sqlList">sql集合</param>
        public static void ExecuteNonQueryBatch(List<string> sqlList)
        {
            // Each statement is paired with null parameters, so it runs as literal SQL text.
            List<KeyValuePair<string, SQLiteParameter[]>> sqlpairs = new List<KeyValuePair<string, SQLiteParameter[]>>();
            foreach (string sql in sqlList)
            {
                KeyValuePair<string, SQLiteParameter[]> sqlpair = new KeyValuePair<string, SQLiteParameter[]>(sql, null);

                sqlpairs.Add(sqlpair);
            }

            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();

                using (SQLiteTransaction trans = conn.BeginTransaction())
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        try
                        {
                            foreach (KeyValuePair<string, SQLiteParameter[]> sqlpair in sqlpairs)
                            {
                                cmd.CommandText = sqlpair.Key;

                                if (sqlpair.Value != null)
                                {
                                    cmd.Parameters.AddRange(sqlpair.Value);
                                }

                                cmd.ExecuteNonQuery();
                            }

                            // The commit is reached only after every statement has succeeded, so
                            // partial results are never committed.
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            Log.WriterExceptionLog(e.Message);

                            // The rollback undoes every statement in the batch, such as the
                            // version that UpdateData writes with its steps, and the caller gets
                            // the exception.
                            trans.Rollback();

                            throw;
                        }
                    }

                }
            }

        }

        /// <summary>
        /// 执行SQL, 返回第1行第1列
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string sql, params SQLiteParameter[] parameters)
        {
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = sql;
                    if (parameters.Length > 0)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    return cmd.ExecuteScalar();
                }
            }
        }

        #region 查询

        /// <summary>
        /// Turns every row into a JSON object whose values are all strings, with NULL as "".
        /// Example: columns id and name holding 1 and NULL give [{"id":"1","name":""}]. Two result
        /// columns with the same name make JObject.Add throw.
        /// </summary>
        public static string ExecuteReader(string sql)
        {
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        JArray arr = new JArray();
                        while (dr.Read())
                        {
                            int fieldCount = dr.FieldCount;
                            JObject jobj = new JObject();
                            for (int i = 0; i < fieldCount; i++)
                            {
                                if (!dr.IsDBNull(i))
                                {
                                    jobj.Add(dr.GetName(i), dr.GetValue(i).ToString());
                                }
                                else
                                {
                                    jobj.Add(dr.GetName(i), "");
                                }
                            }
                            arr.Add(jobj);
                        }

                        // Only the line breaks of the indented JSON are removed, and the
                        // indentation spaces stay. Line breaks inside values are already escaped
                        // by the serializer, so they survive.
                        return arr.ToString().Replace("\r\n", "");
                    }
                }
            }
        }

        /// <summary>
        /// 返回SQLite.Table
        /// </summary>
        /// <returns></returns>
        public static DataTable GetSchema()
        {
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();

                // Returns the TABLES schema collection of the working database, read while the
                // connection is open.
                return connection.GetSchema("TABLES");
            }
        }

        /// <summary>
        /// 获取DataTable,只适用于小量数据
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(string sql, string constr = "")
        {
            // An empty or null constr falls back to the working database. UpdateData passes
            // BaseConnectionString to read the reference copy.
            if (string.IsNullOrEmpty(constr)) constr = ConnectionString;
            using (SQLiteConnection connection = new SQLiteConnection(constr))
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
                    DataTable dataTable = new DataTable();
                    // The connection is never opened here. Fill opens it for the query and closes
                    // it again.
                    adapter.Fill(dataTable);
                    return dataTable;
                }
            }
        }

        /// <summary>
        /// 指定返回类型DataSet,适用SQL含多条select语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataSet(string sql)
        {
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
                    DataSet dataSet = new DataSet();

                    // Fill adds one DataTable per result set, named Table, Table1, Table2 and so
                    // on in statement order. That is how GetInitData gets its tables in sqllist
                    // order.
                    adapter.Fill(dataSet);

                    return dataSet;
                }
            }
        }
        #endregion
    }
}
