namespace briredor.BLL.Model
{
    /// <summary>
    /// Pay channel. The private constructor keeps the set of values closed; Value is the
    /// pay_method sent to the server and logged.
    /// </summary>
    public sealed class PayMethod
    {
        public string Value { get; private set; }
        private PayMethod(string value)
        {
            Value = value;
        }

        public readonly static PayMethod WECHATPAY = new PayMethod("wechatpay");
        public readonly static PayMethod ALIPAY = new PayMethod("alipay");
    }
}
