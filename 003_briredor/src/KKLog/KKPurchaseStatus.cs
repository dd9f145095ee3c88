/*
 * Builds a PurchaseStatus record from a pay window's step. Several step names collapse onto one
 * PayStatus. The pay method comes from either a PayMethod object or its Value string.
 */
using briredor.NetLog;
using System.Linq;

namespace briredor.KKLog
{
    /// <summary>
    /// The purchase steps the pay windows report; each maps to a NetLog.PayStatus.
    /// </summary>
    public enum KKPayStatus
    {
        STARTPAY,
        Opened,
        Initialize,
        打开购买界面,
        WAITING,
        FINISHED,
        Normal,
        支付完成点击,
        Fail,
        Failed,
        QUITPAY,
        购买界面关闭,
        PAYSTATUS_FAILED_PAY_REPAY,
        PAYSTATUS_FAILED_WINCLOSED_REPAY
    }

    /// <summary>
    /// 充值操作 → NetLog.PurchaseStatus. PayMethod takes a BLL.Model.PayMethod or its Value.
    /// </summary>
    public class KKPurchaseStatus : KKAction
    {
        public KKPayStatus PayStatus { get; set; }
        public string OrderID { get; set; }
        public object PayMethod { get; set; }

        public override ILog ToLog(string uid)
        {
            // Synonyms share a result, so Opened and 打开购买界面 both give Starting. A value outside
            // the enum gives None.
            NetLog.PayStatus status = PayStatus switch
            {
                KKPayStatus.STARTPAY or KKPayStatus.Opened or KKPayStatus.Initialize or KKPayStatus.打开购买界面 => NetLog.PayStatus.Starting,
                KKPayStatus.WAITING => NetLog.PayStatus.Paying,
                KKPayStatus.FINISHED or KKPayStatus.Normal or KKPayStatus.支付完成点击 => NetLog.PayStatus.Finished,
                KKPayStatus.Fail or KKPayStatus.Failed => NetLog.PayStatus.Failed,
                KKPayStatus.QUITPAY or KKPayStatus.购买界面关闭 => NetLog.PayStatus.CardTypeOut,
                KKPayStatus.PAYSTATUS_FAILED_PAY_REPAY => NetLog.PayStatus.Repay,
                KKPayStatus.PAYSTATUS_FAILED_WINCLOSED_REPAY => NetLog.PayStatus.FailedRepay,
                _ => NetLog.PayStatus.None
            };
            // A PayMethod is used as it is. A string is matched against the Value of WECHATPAY and
            // ALIPAY, so ALIPAY's Value gives ALIPAY. Any other string, null or other type leaves
            // method null.
            BLL.Model.PayMethod method = PayMethod as BLL.Model.PayMethod
                ?? new[] { BLL.Model.PayMethod.WECHATPAY, BLL.Model.PayMethod.ALIPAY }.FirstOrDefault(m => m.Value == PayMethod as string);
            // The second argument is always null here.
            return new PurchaseStatus(status, null, method, OrderID, uid);
        }
    }
}
