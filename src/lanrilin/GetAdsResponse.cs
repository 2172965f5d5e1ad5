/*
 * Maps the JSON reply of an advertisement request: a result code and message, debug text and the
 * list of ad items, each keyed by its lowercase JSON name.
 */
using Newtonsoft.Json;
using POS.Core.Model;
using System.Collections.Generic;

namespace lanrilin
{
    class GetAdsResponse
    {
        [JsonProperty("code")]
        public int Code { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("debug")]
        public string Debug { get; set; }

        [JsonProperty("adlist")]
        public List<ADItem> ADItems { get; set; }
    }
}
