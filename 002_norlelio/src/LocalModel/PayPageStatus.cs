namespace norlelio.LocalModel
{
    /// <summary>
    /// 支付页面状态
    /// </summary>
    public enum PayPageStatus
    {
        /// <summary>
        /// 页面支付中
        /// </summary>
        Loading,

        /// <summary>
        /// 支付成功
        /// </summary>
        Successful
    }
}
