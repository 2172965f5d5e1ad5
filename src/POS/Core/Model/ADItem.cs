/*
 * Models ad data. ADItem is one ad entry: its id, url and comments are read from JSON keys, and it
 * also holds display state, a duration that defaults to 15 and a material type that defaults to
 * the IMG slot type. Advert groups a list of such items with a device number and a mac address
 * that are also read from JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace POS.Core.Model
{
    public class ADItem
    {

        [JsonProperty("id")]
        public long ID { get; set; }//区分广告
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("comments")]
        public string Comments { get; set; }
        public string html { get; set; }
        public bool IsPalying { get; set; }
        /// <summary>
        /// 显示时长
        /// </summary>
        public int Duration { get; set; } = 15;
        //视频,图片
        public string MaterialType { get; set; } = SlotTypes.IMG;
        /// <summary>
        /// 是否默认屏显
        /// </summary>
        public long is_default { get; set; }
    }

    public class Advert
    {
        public Advert() { }
        /// <summary>
        /// Stores the given list reference itself, so later changes to that list show through
        /// ADItems.
        /// </summary>
        public Advert(List<ADItem> lists)
        {
            this.ADItems = lists;
        }
        public List<ADItem> ADItems { get; set; }

        /// <summary>
        /// 自定义广告
        /// </summary>
        public bool IsOneself { get; set; }

        /// <summary>
        /// 设备号
        /// </summary>
        [JsonProperty("device_no")]
        public string DeviceNo { get; set; }
        /// <summary>
        /// Mac 地址
        /// </summary>
        [JsonProperty("mac")]
        public string Mac { get; set; }
    }
}
