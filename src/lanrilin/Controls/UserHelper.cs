/*
 * Keeps the POS session's settings, store, clerk, goods, user and advert data in static properties
 * and pushes them into the embedded web page as JavaScript globals. BeforeLogin opens the local
 * database first. InitLogin then takes the login JSON, calls SQLiteHelper.GetInitData and injects
 * the data through App.browserShowObj. InitData fills the same properties from a DataSet whose
 * first four tables are read in a fixed order. Other members refresh single pieces on demand:
 * adverts, posters, settings and the card reader. The update lookup posts the stored username to
 * the update service.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Newtonsoft.Json;
using POS.Core.Model;
using System.Collections.Generic;
using System.Data.SQLite;
using brivenor.Model;
using lanrilin.Files;
using System.IO;

namespace lanrilin.Controls
{
    class UserHelper
    {
        /// <summary>
        /// Null until InitData or UpdateSetinng runs; SendToWebBrowser, ReSendToWebBrowser and
        /// ReadCard_init all read it, and the first two do so without a null check.
        /// </summary>
        public static SettingInfo settings { get; set; }
        public static List<StoreInfo> storeinfo { get; set; }
        public static List<Goods> goods_zjsk { get; set; }
        public static UserInfo userinfo { get; set; }
        public static List<Clerk> clerks { get; set; }
        /// <summary>
        /// Created up front so reloadAdvertData can assign ADItems even before any login data
        /// arrives.
        /// </summary>
        public static Advert advert { get; set; } = new Advert();
        /// <summary>
        /// Set only from the login payload in InitLogin.
        /// </summary>
        public static object Mqtt { get; private set; }
        public static void BeforeLogin()
        {
            SQLiteHelper.OpenDatabase();
        }

        /// <summary>
        /// 登录成功后，初始化
        /// </summary>
        /// <param name="jsonstr"></param>
        public static void InitLogin(string jsonstr)
        {
            var user = JsonConvert.DeserializeObject<UserInfo>(jsonstr);
            Mqtt = user.Mqtt;
            ReSendToWebBrowser();
            // Adverts are refreshed from SQLite only when both objects exist; otherwise
            // window.$advert keeps what ReSendToWebBrowser just sent.
            if  (App.secondaryScreen != null && App.browserBackObj != null) {
                reloadAdvertData();
            }
        }

        /// <summary>
        /// A non-null value that differs from the stored one is saved first, both in memory and in
        /// the settings table. A stored value of "1" then starts the reader, and any other value
        /// closes its connection. A null argument keeps the stored value, so the call just
        /// re-applies it. It returns early while settings are not loaded.
        /// </summary>
        internal static void ReadCard_init(string useCardReader)
        {
            if (settings == null || settings.setting == null) return;
            if (useCardReader != null && !useCardReader.Equals(settings.setting.useCardReader))
            {
                settings.setting.useCardReader = useCardReader;
                SQLiteHelper.SetSettingByKey("useCardReader", useCardReader, "是否读卡：0-不读，1-读");
            }
            if ("1".Equals(settings.setting.useCardReader))
            {
                ReadCard.init(() => {
                    ReadCard.OnValueChanged += ReadCard_OnValueChanged;
                });
            }
            else {
                ReadCard.CloseConnection();
            }
        }

        private static void ReadCard_OnValueChanged(object sender, EventArgs e)
        {
            Log.WriterNormalLog("code:"+sender);
            // The card number arrives as the sender; it is converted to a string and
            // JSON-serialized, so it enters the script as a quoted, escaped literal, e.g. 123
            // becomes "123".
            App.browserShowObj.RunJS("demo.$store.commit('SET_SHOW',{cardNo: " + JsonConvert.SerializeObject(Convert.ToString(sender)) + "})");
        }

        /// <summary>
        /// Builds one JSON object with the same six keys that ReSendToWebBrowser sets as window
        /// globals. A null list serializes as null. settings must be non-null.
        /// </summary>
        public static string SendToWebBrowser()
        {
            string jsonStr = "{"
                + "\"$advert\":" + JsonConvert.SerializeObject(advert)
                + ",\"$clerks\":" + JsonConvert.SerializeObject(clerks)
                + ",\"$storeinfo\":" + JsonConvert.SerializeObject(storeinfo)
                + ",\"$setting\":" + JsonConvert.SerializeObject(settings.setting)
                + ",\"$userinfo\":" + JsonConvert.SerializeObject(userinfo)
                + ",\"$zjsk\":" + JsonConvert.SerializeObject(goods_zjsk)
                + "}";
            return jsonStr;
        }

        /**
        *重新载入初始化数据
        */
        public static void ReSendToWebBrowser()
        {
            // SQLiteHelper.GetInitData runs before any value is serialized; each RunJS call below
            // then assigns a single window global.
            SQLiteHelper.GetInitData();
            App.browserShowObj.RunJS("window.$advert=" + JsonConvert.SerializeObject(advert));
            App.browserShowObj.RunJS("window.$clerks=" + JsonConvert.SerializeObject(clerks));
            App.browserShowObj.RunJS("window.$storeinfo=" + JsonConvert.SerializeObject(storeinfo));
            App.browserShowObj.RunJS("window.$setting=" + JsonConvert.SerializeObject(settings.setting));
            App.browserShowObj.RunJS("window.$userinfo=" + JsonConvert.SerializeObject(userinfo));
            App.browserShowObj.RunJS("window.$zjsk=" + JsonConvert.SerializeObject(goods_zjsk));
        }

        /// <summary>
        /// Table order is fixed: 0 is settings (also the source of userinfo), 1 is clerks, 2 is
        /// store info and 3 is the goods for goods_zjsk. A DataSet with fewer tables throws
        /// partway, after the earlier properties have already been replaced.
        /// </summary>
        internal static void InitData(DataSet ds)
        {
            settings = new SettingInfo(ds.Tables[0]);
            userinfo = settings.getUserinfo();
            clerks = Utils.DataTableToList<Clerk>(ds.Tables[1]);
            storeinfo = Utils.DataTableToList<StoreInfo>(ds.Tables[2]);
            goods_zjsk = Utils.DataTableToList<Goods>(ds.Tables[3]);
        }

        /// <summary>
        /// Posts the stored username as sys_uid to App.Config.AUTO_UPDATE_URL and picks a version
        /// from the reply. Entries with sysUid "0" give a general version and all others a specific
        /// one. Within each group the last entry wins. A non-zero code, missing data or any
        /// exception returns an empty string.
        /// </summary>
        public static string GetUpdateInfo()
        {
            try
            {
                string sysuid = GetSysuid();
                string updateinfo = "{sys_uid:\"" + sysuid + "\"}";
                string jsonresult = Utils.SendPost(App.Config.AUTO_UPDATE_URL, updateinfo);
                MyResponseArray arr = JsonConvert.DeserializeObject<MyResponseArray>(jsonresult);
                if (arr.code == 0 && arr.data != null && arr.data.Count > 0)
                {
                    string tag0 = "";
                    string tag1 = "";
                    foreach (Dictionary<string, object> item in arr.data)
                    {
                        var version = item["osVersion"].ToString();
                        if (item["sysUid"].Equals("0"))
                        {
                            tag0 = version;
                        }
                        else
                        {
                            tag1 = version;
                        }
                    }
                    // The specific version beats the general one. Example: entries (sysUid "0",
                    // osVersion "A") and (sysUid "s1", osVersion "B") return "B"; with only the
                    // first entry the result is "A".
                    return String.IsNullOrEmpty(tag1) ? tag0 : tag1;
                }
            }catch(Exception ex)
            {
                // Only the message is logged; the caller gets the same empty string as for a reply
                // without data.
                Log.WriterNormalLog(ex.Message);
            }
            return "";
        }

        private static string GetSysuid()
        {
            return SQLiteHelper.GetSettingByKey("username");
        }

        /// <summary>
        /// Replaces only the advert items with the advert query's rows. The static advert always
        /// changes, but the page is updated only when browserShowObj exists.
        /// </summary>
        internal static void reloadAdvertData()
        {
            DataTable dataTable = SQLiteHelper.ExecuteDataTable(SQLiteHelper.sql_advert, "");
            advert.ADItems = Utils.DataTableToList<ADItem>(dataTable);
            if (App.browserShowObj != null)
                App.browserShowObj.RunJS("window.$advert=" + JsonConvert.SerializeObject(advert));
        }

        internal static List<Poster> getPoster()
        {
            DataTable dataTable = SQLiteHelper.ExecuteDataTable(SQLiteHelper.sql_poster, "");
            List<Poster> posters = Utils.DataTableToList<Poster>(dataTable);
            // FileManager.Instance.DownLoads receives the posters before their img paths are set
            // below.
            FileManager.Instance.DownLoads(posters);
            foreach (Poster p in posters)
            {
                // Keeps the text after the last slash: "pics/a/b.png" gives "b.png". With no
                // slash, LastIndexOf returns -1, nothing is removed and the whole value is used.
                string file = p.remoteImg.Remove(0,p.remoteImg.LastIndexOf("/")+1);
                p.img = Path.Combine(Configs.LocalPosterDir,file);
            }
            return posters;
        }

        /// <summary>
        /// Reloads only the settings table and replaces settings, leaving userinfo unchanged.
        /// Returns a JSON object holding just the $setting key.
        /// </summary>
        internal static string UpdateSetinng()
        {
            DataTable dataTable = SQLiteHelper.ExecuteDataTable(SQLiteHelper.sql_setting, "");
            settings = new SettingInfo(dataTable);
            return "{\"$setting\":" + JsonConvert.SerializeObject(settings.setting) + "}";
        }
    }
}
