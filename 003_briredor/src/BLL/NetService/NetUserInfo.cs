/*
 * Fetches the signed-in user's profile and maps the response into a new UserInfo. ProcessData runs
 * only on an Ok code with a data token. It reads each field by its JSON key, with defaults for
 * several, derives the display name, then compares token secrets and logs a warning on a mismatch.
 */
using briredor.BLL.Model;
using briredor.Extension;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace briredor.BLL.NetService
{
    public class NetUserInfo : NetBase
    {
        public UserInfo User { get; set; }
        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    // User is replaced before any field is read. An exception partway through
                    // therefore leaves a partly filled object in place after the warning is
                    // logged.
                    User = new UserInfo();
                    User.UID = token.GetJSONValue<string>("uid");
                    User.NickName = token.GetJSONValue<string>("nickname");
                    User.Avatar = token.GetJSONValue<string>("avatar");
                    User.Is_Vip = token.GetJSONValue("is_vip", false);
                    User.Is_Svip = token.GetJSONValue("is_high_vip", false);
                    // Missing isp and isp_tips keys give 0 and an empty string; the two VIP flags
                    // above default to false.
                    User.Isp = (token["isp"] != null) ? token["isp"].ToObject<int>() : 0;
                    User.Isp_Tips = (token["isp_tips"] != null) ? token["isp_tips"].ToObject<string>() : "";
                    User.Mobile = token.GetJSONValue<string>("mobile");
                    User.Type = token.GetJSONValue<string>("type", "");
                    User.VIPExpire = token.GetJSONValue<string>("vip_expire");
                    User.SVIPExpire = token.GetJSONValue<string>("high_vip_expire");
                    // Account and Mobile are both read from the mobile key.
                    User.Account = token.GetJSONValue<string>("mobile");
                    User.Coin = token.GetJSONValue<string>("kcoin");
                    User.InviteCode = token.GetJSONValue<string>("invite_code");
                    User.InviteLink = token.GetJSONValue<string>("invite_link");
                    User.InviteText = token.GetJSONValue<string>("invite_txt");
                    User.InviteTips = token.GetJSONValue<string>("invite_tips");
                    User.UserTags = token.GetJSONValue<UserTags>("tags");
                    User.SteamInfo = token.GetJSONValue<briredor.Model.SteamInfo>("steam_info");
                    User.Vip_Minutes = token.GetJSONValue<System.Numerics.BigInteger>("vip_minutes");
                    User.Vip_Seconds = token.GetJSONValue<System.Numerics.BigInteger>("vip_seconds");
                    User.Vip_Switch = token.GetJSONValue<bool>("vip_switch");
                    // A null, empty or whitespace-only nickname falls back to the account, so such
                    // a user is shown by mobile number.
                    if (string.IsNullOrWhiteSpace(User.NickName))
                    {
                        User.NickName = User.Account;
                    }
                    User.EmptyGameSlogan = token.GetJSONValue<string>("empty_game_list_txt");

                    // The null-conditional reads make a missing token on either side compare as
                    // null. Only differing secrets are logged, and the profile is kept either way.
                    if (User?.Token?.Secret != Token?.Secret)
                    {
                        LogHepler.WriteLog("secret inconsistent", "log\\httplog.log", LogLevel.Warn, 5242880, true, "nk", true, true);
                    }
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        /// <summary>
        /// Needs the caller's token; the request method is not set here.
        /// </summary>
        public NetUserInfo(TokenInfo token)
            : base()
        {
            Token = token;
            Path = "/jsAPI/user/info";
        }
    }
}
