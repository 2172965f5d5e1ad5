/*
 * Plain records for goods and store rows. Goods holds identity, name, pinyin and first-letter
 * search text, a code, packing and a fingerprint. StoreInfo holds contact details, nullable create
 * and revise times, a nullable delete flag, a non-nullable sync flag, and discount and general
 * settings kept as strings.
 */
using System;

namespace POS.Core.Model
{
    public class Goods
    {
        public long id { get; set; }
        public string name { get; set; }
        public string pinyin { get; set; }
        public string code { get; set; }
        public string fingerprint { get; set; }
        public string first_letters { get; set; }
        public string packing { get; set; }
    }

    public class StoreInfo
    {
        public long id { get; set; }
        public string guid { get; set; }
        public string name { get; set; }
        public string addr { get; set; }
        public string industry { get; set; }
        public string contacter { get; set; }
        public string tel { get; set; }
        public string phone { get; set; }
        public string qq { get; set; }
        public string wechat { get; set; }
        public DateTime? createtime { get; set; }
        public DateTime? revisetime { get; set; }
        public long? is_deleted { get; set; }
        /// <summary>
        /// Unlike is_deleted, this flag is not nullable, so it reads 0 whenever it is never
        /// assigned.
        /// </summary>
        public long is_synced { get; set; }
        public string fingerprint { get; set; }
        public string discount_settings { get; set; }
        public string settings { get; set; }

    }
}
