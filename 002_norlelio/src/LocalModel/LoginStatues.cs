namespace norlelio.LocalModel
{
    /// <summary>
    /// 登陆页面状态
    /// </summary>
    public enum LoginStatues
    {
        /// <summary>
        /// 页面从服务端获取待处理状态
        /// </summary>
        Default,
        /// <summary>
        /// 页面正在登陆中
        /// </summary>
        Logining,
        /// <summary>
        /// 页面登陆成功
        /// </summary>
        Successful,
        /// <summary>
        /// 页面登陆失败
        /// </summary>
        Failed
    }
}
