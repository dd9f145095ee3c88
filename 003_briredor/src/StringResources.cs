/*
 * Holds the fixed UI text for menu entries, the password rule message and game platform labels as
 * compile-time constants; as const fields, their values are copied into each assembly that refers
 * to them when it is built.
 */
namespace briredor
{
    public static class StringResources
    {
        public const string InviteCodeString = "邀请好友";
        public const string SystemSettingsString = "系统设置";
        public const string AboutString = "关于我们";
        public const string ExchangeCodeString = "时长兑换";
        public const string CoinTransferString = "K币转赠";
        public const string NetToolsString = "网络工具";
        public const string LogoutString = "退出登录";
        public const string FeedbackString = "问题反馈";

        public const string CryptographicCheckString = "必须包含字母和数字的组合，不能使用空格特殊字符，长度在8-20之间";

        public const string SteamGameString = "Steam";
        public const string OriginGameString = "Origin";
        public const string NexonGameString = "Nexon";
        public const string UbisoftGameString = "育碧";
        public const string BattlenetGameString = "暴雪";
        public const string OtherGameString = "其它";
        public const string Epic = "Epic";
    }
}
