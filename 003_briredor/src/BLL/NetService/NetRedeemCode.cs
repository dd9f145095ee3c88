/*
 * Posts a redeem code with the user's token as one URL-encoded form field. No reply data is
 * parsed.
 */
using briredor.Extension;
using System.Collections.Generic;

namespace briredor.BLL.NetService
{
    /// <summary>
    /// 兑换码兑换时长,需Token; the outcome is the server's code and msg.
    /// </summary>
    public class NetRedeemCode : NetBase
    {
        public string RedeemCode { get; set; }

        /// <summary>
        /// A null code is sent as "code=".
        /// </summary>
        public override string GetParameterData(bool urlEncode = false)
        {
            return new List<Extension.Tuple<string, string>>()
            {
                Extension.Tuple.Create("code", RedeemCode)
            }.JointString(true, "&", "=");
        }

        public NetRedeemCode(TokenInfo token, string code)
        {
            Token = token;
            Path = "/jsAPI/user/redeem";
            Method = "POST";
            RedeemCode = code;
        }
    }
}
