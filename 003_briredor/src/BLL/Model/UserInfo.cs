using briredor.BLL.NetService;
using briredor.Tools;
using Newtonsoft.Json;
using System;
using System.Numerics;

namespace briredor.BLL.Model
{
    /// <summary>
    /// The signed-in user's profile, filled by NetUserInfo. Vip_Seconds is counted down in place
    /// while time is switched on, so it raises PropertyChanged.
    /// </summary>
    public class UserInfo : PropertyChangedBase
    {
        public string UID { get; set; }
        public string NickName { get; set; }
        public string Avatar { get; set; }
        public string Account { get; set; }
        public string Mobile { get; set; }
        public string Type { get; set; }
        public bool Is_Vip { get; set; }
        public bool Is_Svip { get; set; }
        public string VIPExpire { get; set; }
        public string SVIPExpire { get; set; }
        public int Isp { get; set; }
        public string Isp_Tips { get; set; }
        public string Coin { get; set; }
        public string InviteCode { get; set; }
        public string InviteLink { get; set; }
        public string InviteText { get; set; }
        public string InviteTips { get; set; }
        public UserTags UserTags { get; set; }
        public briredor.Model.SteamInfo SteamInfo { get; set; }
        public BigInteger Vip_Minutes { get; set; }

        private BigInteger _Vip_Seconds;
        public BigInteger Vip_Seconds
        {
            get { return _Vip_Seconds; }
            set
            {
                _Vip_Seconds = value;
                OnPropertyChanged(() => Vip_Seconds);
            }
        }

        /// <summary>
        /// True while paid time is counting down (time switched on).
        /// </summary>
        public bool Vip_Switch { get; set; }
        public string EmptyGameSlogan { get; set; }

        /// <summary>
        /// The session's token: the one NetAccessToken keeps until log-out.
        /// </summary>
        [JsonIgnore]
        public TokenInfo Token
        {
            get { return NetAccessToken.NetToken; }
        }

        /// <summary>
        /// Whether VIP lasts at least the given minutes: until VIPExpire, or, when that is not a
        /// date, by Vip_Minutes.
        /// </summary>
        public bool IsVIPPlentyTime(int minutes)
        {
            if (DateTime.TryParse(VIPExpire, out DateTime expire))
                return (expire - DateTime.Now).TotalMinutes >= minutes;
            return Vip_Minutes >= minutes;
        }
    }
}
