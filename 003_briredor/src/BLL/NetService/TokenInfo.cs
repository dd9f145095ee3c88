/*
 * Holds an access token, its secret and its expiry as strings bound to the access_token, secret
 * and expires_at JSON keys. It also has HTTP and network status fields, which carry no JSON
 * attribute.
 */
using briredor.Tools;
using Newtonsoft.Json;
using System.Net;

namespace briredor.BLL.NetService
{
    /// <summary>
    /// 令牌数据
    /// </summary>
    public class TokenInfo
    {
        [JsonProperty(PropertyName = "access_token")]
        public string Access { get; set; }

        [JsonProperty(PropertyName = "secret")]
        public string Secret { get; set; }

        [JsonProperty(PropertyName = "expires_at")]
        public string Expires { get; set; }

        public HttpStatusCode HttpStatusCode { get; set; }
        public WebExceptionStatus WebExceptionStatusCode { get; set; }

        public TokenInfo()
            : base()
        {
        }

        /// <summary>
        /// Chains to the empty constructor and stores the three values unchanged; the status fields
        /// keep their defaults.
        /// </summary>
        public TokenInfo(string accessToken, string secretToken, string expires)
            : this()
        {
            Access = accessToken;
            Secret = secretToken;
            Expires = expires;
        }
    }
}
