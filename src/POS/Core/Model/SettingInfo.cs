/*
 * Builds a single Setting object from key-value rows. The DataTable constructor makes a dictionary
 * from each row's first and second columns, round-trips it through JSON so keys land on matching
 * property or JsonProperty names, then stamps the configured system name. getUserinfo copies the
 * four credential fields into a UserInfo. It needs setting, which only the DataTable constructor
 * fills; the list constructor only stores its list and leaves setting null.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Newtonsoft.Json;

namespace POS.Core.Model
{
    /// <summary>
    ///  从服务器取的多条键值数据转单条Json格式的数据
    /// </summary>
    public class SettingInfo
    {
        public SettingInfo(List<Setting> lists)
        {
            this.settings = lists;
        }


        public SettingInfo(DataTable dataTable)
        {
            // ToDictionary throws ArgumentException if two rows share a key. DBNull cells become
            // empty strings through ToString. Example: rows ("userpwd","abc") and ("stock","1")
            // give {"userpwd":"abc","stock":"1"}.
            var dicObj = dataTable.Rows.Cast<DataRow>().ToDictionary(x => x[0].ToString(), x => x[1].ToString());
            string dictStr = JsonConvert.SerializeObject(dicObj);
            // Keys with no matching property are ignored, and properties absent from the rows keep
            // their initial values. In the example above, Pass becomes "abc", stock becomes "1",
            // and voice_off stays "0".
            this.setting = JsonConvert.DeserializeObject<Setting>(dictStr);
            // systemname is already set here because field initializers run before the constructor
            // body.
            this.setting.SystemName= systemname;
        }

        private List<Setting> settings { get; set; }

        /// <summary>
        /// Public field that stays null when the list constructor is used.
        /// </summary>
        public Setting setting;

        /// <summary>
        /// Read from appSettings when each instance is created; it is null if the key is absent.
        /// </summary>
        private string  systemname = ConfigurationManager.AppSettings["SystemName"];

        /// <summary>
        /// Passing Accesstoken through UserInfo's setter turns a null or empty token into "", and
        /// UserInfo's getter later adds the "Bearer " prefix.
        /// </summary>
        internal UserInfo getUserinfo()
        {
            UserInfo user = new UserInfo(); 
            user.Accesstoken = setting.Accesstoken;
            user.Sysuid = setting.Sysuid;
            user.Syssid = setting.Syssid;
            user.Pass = setting.Pass;
            return user;
        }
    }

    /// <summary>
    /// Every value is a string because the rows are converted with ToString, so numbers and
    /// switches are kept as text.
    /// </summary>
    public class Setting {
        /// <summary>
        /// app.config的systemname
        /// </summary>
        public string SystemName { get; set; }

        [JsonProperty("userpwd")]
        public string Pass { get; set; }
        [JsonProperty("usersid")]
        public string Syssid { get; set; }
        [JsonProperty("usertoken")]
        public string Accesstoken { get; set; }
        [JsonProperty("useruid")]
        public string Sysuid { get; set; }


        /// <summary>
        /// The source key contains a dot, so it is mapped explicitly onto a plain property name.
        /// </summary>
        [JsonProperty("sync.lastime")]
        public string synclastime { get; set; }

        public string stock { get; set; }
        public string cutsmallmoney { get; set; }
        public string username { get; set; }
        public string employeenumber { get; set; }
        public string ultimate { get; set; }
        public string employeenumber_list { get; set; }
        public string employeeremember { get; set; }

        public string period { get; set; }
        public string enddate { get; set; }
        public string userremember { get; set; }
        public string userlastime { get; set; }

        public string devicecode { get; set; }

        public string show_ad { get; set; }
        public string remark_content { get; set; }
        public string font_value { get; set; }
        public string line_height { get; set; }
        public string print_cols { get; set; }

        public string print_cols_label { get; set; }
        public string print_small_ticket_afterpay { get; set; }

        public string useCardReader { get; set; }
        public string show_novice { get; set; }

        public string recycle { get; set; }
        public string print_card_small_ticket_afterpay { get; set; }
        public string smallPrinterCopies { get; set; }

        public string labelPrinterCopies { get; set; }
        public string tipPrinterCopies { get; set; }
        public string remarkSwitch { get; set; }
        public string version { get; set; }

        public string sales_order { get; set; }

        public string has_moneybox { get; set; }
        public string labelprint { get; set; }
        public string moneybox { get; set; }
        public string posprint { get; set; }
        public string tipprint { get; set; }
        public string estimatedProfit { get; set; }
        public string eye { get; set; }
        public string hasWeigh { get; set; }
        public string weighValue { get; set; }
        public string weighTypeValue { get; set; }
        public string weighStatus { get; set; }
        public string showKexian { get; set; }
        public string kexianValue { get; set; }

        public string setLabelDefault { get; set; }

        public string printVipPrice { get; set; }
        public string setTipDefault { get; set; }
        public string labelItem { get; set; }
        public string set_priceNotice { get; set; }
        public string isOnceOpen { get; set; }

        /// <summary>
        /// These initial values remain whenever the rows lack the key, for example an empty list
        /// "[]" for memberInfoArr.
        /// </summary>
        public string voice_off { get; set; } = "0";

        public string memberInfoArr { get; set; } = "[]";
        public string logAndCode { get; set; } = "[]";
    }
}
