/*
 * Fetches the client access token once and keeps it in the static NetToken, so later Fire calls
 * reuse it without a request. The lock around Fire makes callers take turns while nothing is kept
 * yet, and a failed reply leaves NetToken null so the next Fire asks again.
 */
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace briredor.BLL.NetService
{
    /// <summary>
    /// The client's access token, asked for once and kept in NetToken until the user logs out.
    /// </summary>
    public class NetAccessToken : NetBase
    {
        /// <summary>
        /// Static, so one lock is shared by every instance.
        /// </summary>
        private static readonly object locker = new object();

        public static TokenInfo NetToken { get; set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    Token = token.ToObject<TokenInfo>();
                    NetToken = Token;
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        public override void Fire()
        {
            lock (locker)
            {
                if (NetToken == null)
                {
                    base.Fire();
                    return;
                }
                // Reused token: Code is set to Ok so callers treat it as a successful request.
                Token = NetToken;
                Code = new NetCode(NetCodeValue.Ok, false, string.Empty);
            }
        }

        public NetAccessToken()
            : base()
        {
            Path = "/site/token";
            IsWithHeader = false;
            IsPutUIMessage = false;
        }
    }
}
