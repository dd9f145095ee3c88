using System.ComponentModel;

namespace briredor.NetLog
{
    /// <summary>
    /// Usage-log record for machine information. It carries no code or message, and always passes
    /// true as the third base argument.
    /// </summary>
    public class ComputerInfo : Base
    {
        /// <summary>
        /// uid may be omitted; null is then handed to the base unchanged.
        /// </summary>
        public ComputerInfo(string uid = null)
            : base(uid, null, true) { }
    }

    /// <summary>
    /// Text-message result record. It never carries a UID, so the third base argument is always
    /// null.
    /// </summary>
    class SMS : NetBase
    {
        public SMS(int Code, string Message) : base(Code, Message, null) { }
    }

    /// <summary>
    /// Chat-app login result record. Unlike SMS, it can carry a UID, which defaults to null.
    /// </summary>
    public class WeChatLogin : NetBase
    {
        public WeChatLogin(int Code, string Message, string UID = null) : base(Code, Message, UID) { }
    }

    /// <summary>
    /// 充值界面操作标记
    /// </summary>
    public enum PayStatus
    {
        /// <summary>
        /// 无操作
        /// </summary>
        [Description("无操作")]
        None,
        /// <summary>
        /// 进入充值
        /// </summary>
        [Description("进入充值")]
        Starting,
        /// <summary>
        /// 支付中
        /// </summary>
        [Description("支付中")]
        Paying,
        /// <summary>
        /// 支付完成
        /// </summary>
        [Description("支付完成")]
        Finished,
        /// <summary>
        /// 支付失败
        /// </summary>
        [Description("支付失败")]
        Failed,
        /// <summary>
        /// 选择续费类型时关闭支付窗体
        /// </summary>
        [Description("选择续费类型时关闭支付窗体")]
        CardTypeOut,
        /// <summary>
        /// 支付过程中关闭支付窗体
        /// </summary>
        [Description("支付过程中关闭支付窗体")]
        PayingOut,
        /// <summary>
        /// 支付过程中返回到续费类型页面
        /// </summary>
        [Description("支付过程中返回到续费类型页面")]
        PayingBack,
        /// <summary>
        /// 点击重新支付
        /// </summary>
        [Description("点击重新支付")]
        Repay,
        /// <summary>
        /// 在失败弹窗点击重新支付
        /// </summary>
        [Description("在失败弹窗点击重新支付")]
        FailedRepay
    }
}
