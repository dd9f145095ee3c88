namespace norlelio.LocalModel
{
    /// <summary>
    /// Default is zero, so an unassigned field of this type reads as Default.
    /// </summary>
    public enum LocalCheckStatues
    {
        /// <summary>
        /// 除了logins方法的其他状态逻辑
        /// </summary>
        Default,

        /// <summary>
        /// 检测成功
        /// </summary>
        Successful,

        /// <summary>
        /// 检测失败
        /// </summary>
        Failed,
         /// <summary>
         /// 检测降火员登录动作
         /// </summary>
        Logins
    }
}
