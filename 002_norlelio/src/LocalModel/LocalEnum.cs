namespace norlelio.LocalModel
{
    /// <summary>
    /// PageStatues 界面状态码
    /// </summary>
    public enum PageStatues
    {
        /// <summary>
        /// PageDefault is the zero value and is what the parameterless LoginPageResult uses.
        /// </summary>
        PageDefault,
        /// <summary>
        /// 用户信息有变动
        /// </summary>
        UserInfoDataChanged,
        /// <summary>
        /// 登陆完成
        /// </summary>
        LoginComplete,
        /// <summary>
        /// 注册完成
        /// </summary>
        RegisterComplete,
        /// <summary>
        /// 登陆用户过期了也在线
        /// </summary>
        LoginExpireOnLine,
        /// <summary>
        /// 登陆用户过期了不在线
        /// </summary>
        LoginExpireOffLine,
        /// <summary>
        /// 注册成功
        /// </summary>
        RegistereComplete,
        /// <summary>
        /// 注册失败
        /// </summary>
        RegisterFail,
        /// <summary>
        /// 切换到下层
        /// </summary>
        SwitchDown,
        /// <summary>
        /// 切换到上层
        /// </summary>
        SwitchUp,
        /// <summary>
        /// 切换窗口
        /// </summary>
        Switch,
        Default_,
        /// <summary>
        /// 非客户端状态码
        /// </summary>
        Unknow,
        PageLoaded
    }
}
