using Newtonsoft.Json;
using System.Collections.Generic;

namespace briredor.BLL.Model
{
    /// <summary>
    /// One price plan. Amounts and counts are kept as the server's text; Tag names the pages that
    /// offer it ("month", "high_vip", "minute").
    /// </summary>
    public class VIPPriceInfo
    {
        [JsonProperty(PropertyName = "days")]
        public string Days { get; set; }
        [JsonProperty(PropertyName = "high_vip_days")]
        public string High_Vip_Days { get; set; }
        [JsonProperty(PropertyName = "minutes")]
        public string Minutes { get; set; }
        [JsonProperty(PropertyName = "note")]
        public string Note { get; set; }
        [JsonProperty(PropertyName = "price")]
        public string Price { get; set; }
        [JsonProperty(PropertyName = "origin_price")]
        public string Origin_Price { get; set; }
        [JsonProperty(PropertyName = "display_price")]
        public string Display_Price { get; set; }
        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }
        [JsonProperty(PropertyName = "time_limit")]
        public string Time_Limit { get; set; }
        [JsonProperty(PropertyName = "tag")]
        public List<string> Tag { get; set; } = new List<string>();
    }
}
