using briredor.Tools;


namespace briredor.BLL.NetService
{
    public enum CarType
    {
        /// <summary>
        /// 包月
        /// </summary>
        months = 0,       
        
        /// <summary>
        /// 包时
        /// </summary>
        minutes = 1,


        high_vip = 2,
    }

    public interface ILogOut
    {
        /// <summary>
        /// Both flags default to false.
        /// </summary>
        void LogOut(bool accler = false, bool mandatory_logout = false);
    }

    /// <summary>
    /// 异常返回值
    /// </summary>
    public enum NetCodeValue
    {
        /// <summary>
        /// Ok and InvalidVerification reuse HTTP status numbers. All other failure codes are
        /// negative.
        /// </summary>
        Ok = 200,
        InvalidLogin = -1,
        Unknown = -999,
        InvalidVIP = -1001,   //无小时VIP
        InvalidProVIP = -1002,  //无专享VIP
        InvalidPhone = -1003,   //错误的手机号
        InvalidRequest = -2000,  //无效请求
        InvalidInput = -2001,  //非法输入
        InvalidVerification = 403,   //滑动验证未通过
    }
}
