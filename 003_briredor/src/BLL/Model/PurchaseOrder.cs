using Newtonsoft.Json;

namespace briredor.BLL.Model
{
    /// <summary>
    /// A created payment order. PayMethod is not in the reply; the service sets the method it
    /// asked for.
    /// </summary>
    public class PurchaseOrder
    {
        [JsonProperty(PropertyName = "sn")]
        public string OrderID { get; set; }
        [JsonProperty(PropertyName = "wechatpay_link")]
        public string WeChatpayLink { get; set; }
        [JsonProperty(PropertyName = "alipay_link")]
        public string AlipayLink { get; set; }
        [JsonIgnore]
        public PayMethod PayMethod { get; set; }
    }
}
