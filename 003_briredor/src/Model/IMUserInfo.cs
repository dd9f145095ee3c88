/*
 * Carries a user's uid plus the IM account id and token, mapped from the uid, im_id and im_token
 * JSON keys.
 */
using Newtonsoft.Json;

namespace briredor.Model
{
    public class IMUserInfo
    {
        /// <summary>
        /// 用户的uid
        /// </summary>
        [JsonProperty(PropertyName = "uid")]
        public string UID { get; set; }
        /// <summary>
        /// IM的ID
        /// </summary>
        [JsonProperty(PropertyName = "im_id")]
        public string IM_ID { get; set; }
        /// <summary>
        /// IM的TOKEN
        /// </summary>
        [JsonProperty(PropertyName = "im_token")]
        public string IM_Token { get; set; }
    }
}
