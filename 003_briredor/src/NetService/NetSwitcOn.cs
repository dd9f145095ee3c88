/*
 * Sends a request to the VIP switch-on endpoint with the given token. It adds no parameters and
 * reads nothing from the response.
 */
using briredor.BLL.NetService;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json.Linq;

namespace briredor.NetService
{
    using Newtonsoft.Json;

    /// <summary>
    /// 静音开关
    /// </summary>
    public class NetSwitcOn : NetBase
    {
        /// <summary>
        /// 静音开启
        /// </summary>
        /// <param name="token">登录user key</param>
        public NetSwitcOn(TokenInfo token)
        {
            Token = token;
            Path = "/jsAPI/user/vip_switch_on";
        }
    }
}
