/*
 * Defines the settings that supply the service endpoints and works out where update manifests
 * live. Each Configs instance starts with production or development hosts according to is_product
 * at construction. GetUpdateUrl looks up this install's update folder, and when that folder's
 * manifest exists SetUpdateConfig downloads it, decrypts its payload into a new Configs that
 * replaces App.Config, and takes the update URL from it. Static members hold local folders, the
 * machine MAC and the file version, computed once per process.
 */
using AutoUpdaterDotNET;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Diagnostics;
using lanrilin.Controls;

namespace lanrilin
{
    public class Configs
    {
        /// <summary>
        /// Read by the field initialisers below, so changing it affects only Configs objects
        /// created afterwards.
        /// </summary>
        public static bool is_product = true;
        private string uPDATEURL = "";
        public string UPDATEURL { get => uPDATEURL; set => uPDATEURL = value; }
        /// <summary>
        /// With is_product false, each host gets a dev. prefix in place of its production prefix.
        /// </summary>
        private string aUTO_UPDATE_URL = "https://" + (is_product ? "" : "dev.") + "pos.retailhub.example/POSAPI/upload/getUpdFlgByUid";
        public string AUTO_UPDATE_URL { get => aUTO_UPDATE_URL; set => aUTO_UPDATE_URL = value; }
        private string httpUrl = "https://" + (is_product ? "www." : "dev.") + "retailhub.example";
        public string HttpUrl { get => httpUrl; set => httpUrl = value; }
        private string aPIURL = "https://" + (is_product ? "www." : "dev.") + "retailhub.example";
        public string APIURL { get => aPIURL; set => aPIURL = value; }
        private string pOSURL = "https://" + (is_product ? "" : "dev.") + "pos.retailhub.example/POSAPI";
        public string POSURL { get => pOSURL; set => pOSURL = value; }
        private string vIPURL = "https://" + (is_product ? "" : "dev.") + "vip.retailhub.example/VIPAPI";
        public string VIPURL { get => vIPURL; set => vIPURL = value; }
        private string pUSHURL = "https://" + (is_product ? "" : "dev.") + "push.retailhub.example/push";
        public string PUSHURL { get => pUSHURL; set => pUSHURL = value; }
        private string oNLINEURL = "https://" + (is_product ? "" : "dev.") + "bmp.retailhub.example";
        public string ONLINEURL { get => oNLINEURL; set => oNLINEURL = value; }
        private string wEBSOCKETURL = "https://" + (is_product ? "" : "dev.") + "mp.retailhub.example/";
        public string WEBSOCKETURL { get => wEBSOCKETURL; set => wEBSOCKETURL = value; }
        private string pAYURL = "https://" + (is_product ? "" : "dev.") + "pay.retailhub.example/spring-boot-pay";
        public string PAYURL { get => pAYURL; set => pAYURL = value; }
        private string topicUrl = is_product ? "mqtt.retailhub.example": "dev.retailhub.example";
        public string TopicUrl { get => topicUrl; set => topicUrl = value; }

        public static readonly String FileDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "advert");
        public static readonly String CacheDir = Path.Combine(FileDir, "cache");
        /// <summary>
        /// Relative, so LocalDir and LogoDir resolve against the current working directory, unlike
        /// FileDir and CacheDir under the app base folder.
        /// </summary>
        public static readonly String LocalDir = "local";
        public static readonly String LogoDir = Path.Combine(LocalDir, "logo");

        public static readonly string Scheme = "https";
        public static readonly string DomainName = "www.posvendor.example";
        /// <summary>
        /// Built from Scheme and DomainName, the same host that the main browser start page uses.
        /// </summary>
        public static readonly string LocalPosterDir = Scheme + "://" + DomainName + "/advert/";

        public static readonly string Mac = NetworkConnection.GetMac();
        public static readonly string Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        /// <summary>
        /// Computed on every read from App.Config.HttpUrl, so it follows a replaced App.Config.
        /// </summary>
        static string updateDir { get => App.Config.HttpUrl + "/POS/"; }
        public static string GetUpdateUrl()
        {
            Log.WriterNormalLog("版本更新URL取得：");
            string UpdateUrl = UserHelper.GetUpdateInfo();
            string fileUrl = "";
            // An empty update folder name from UserHelper means no update, and an empty string is
            // returned.
            if (!String.IsNullOrEmpty(UpdateUrl))
            {
                // First choice is the install's own folder manifest; when it exists,
                // SetUpdateConfig may replace fileUrl with UPDATEURL from the decrypted settings.
                fileUrl = updateDir + UpdateUrl + "/ver.xml";
                if (Utils.HttpFileExist(fileUrl))
                {
                    SetUpdateConfig(ref fileUrl);
                }
                else
                {
                    fileUrl = updateDir + ((new System.Version(Configs.Version) < new System.Version("2.0.0.0")) ? "ver.xml" : "ver2.xml");
                    if (!Utils.HttpFileExist(fileUrl))
                    {
                        fileUrl = "";
                    }
                }
            }
            // FormMain starts the updater only for a non-empty result.
            return fileUrl;
        }

        internal static void SetUpdateConfig(ref string fileUrl)
        {
            try
            {
                // An invalid URL throws here and lands in the catch, leaving fileUrl and
                // App.Config unchanged.
                Uri urlTest = new Uri(fileUrl);
                using WebClient webClient = new WebClient();
                // The proxy gets the logged-on user's credentials so the download can pass an
                // authenticating proxy.
                webClient.Proxy.Credentials = CredentialCache.DefaultCredentials;
                using Stream stream = new MemoryStream(webClient.DownloadData(urlTest));
                XmlSerializer xr = new XmlSerializer(typeof(Config));
                using XmlTextReader reader = new XmlTextReader(stream);
                // With no resolver, external references in the XML are not fetched while reading.
                reader.XmlResolver = null;
                var itemP = (Config)xr.Deserialize(reader);
                if (!String.IsNullOrEmpty(itemP.parms))
                {
                    // Deserializing into Configs runs its initialisers first, so settings missing
                    // from the JSON keep their default hosts; UPDATEURL defaults to empty, so if
                    // the JSON omits it the caller gets an empty URL and skips updating.
                    App.Config = JsonConvert.DeserializeObject<Configs>(Utils.Decrypt(itemP.parms));
                    fileUrl = App.Config.UPDATEURL;
                }
            }
            catch (Exception _ex)
            {
                // Failures are only logged; the caller then keeps the manifest URL it passed in.
                Log.WriterExceptionLog(_ex.Message);
            }
        }
    }
    /// <summary>  
    /// 配置文件对象  
    /// </summary>  
    [XmlRoot("item")]
    public class Config
    {
        /// <summary>
        /// Holds the encrypted settings text that SetUpdateConfig decrypts into Configs JSON.
        /// </summary>
        [XmlElement("parms")]
        public string parms { get; set; }
    }
}
