/*
 * Holds session credentials and serializes itself to JSON through ToString.
 */
using Newtonsoft.Json;

namespace POS.Core.Model
{
    class UserInfo
    {
        public string Sysuid { get; set; }
        public string Syssid { get; set; }
        [JsonProperty("token")]
        public string Accesstoken { get => _accesstoken.StartsWith("Bearer ") ? _accesstoken : "Bearer " + _accesstoken; set => _accesstoken = string.IsNullOrEmpty(value) ? "" : value; }
        public string Username { get; set; }
        public string Pass { get; set; }

        public string ClassId { get; set; }

        [JsonProperty("mqtt")]
        public int Mqtt { get; set; } = -1;
        private string _accesstoken = "";

        public override string ToString()
        {
            // Serialization reads the Accesstoken getter, so the "token" value carries the prefix;
            // the private backing field is not written.
            return JsonConvert.SerializeObject(this);
        }
    }
}
