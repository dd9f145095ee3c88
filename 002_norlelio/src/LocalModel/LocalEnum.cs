namespace norlelio.LocalModel
{
    /// <summary>
    /// PipStatus 插件状态码
    /// </summary>
    public enum PipStatus
    {
        /// <summary>
        /// This status is sent to the service inside PipValusModel; without explicit numbers each
        /// member's value follows declaration order, so add new members at the end.
        /// </summary>
        Default,
        /// <summary>
        /// 命中卡密
        /// </summary>
        Hit,
        /// <summary>
        /// 启动加速成功
        /// </summary>
        StartSuccess,
        /// <summary>
        /// 停止加速
        /// </summary>
        StopRelay,
        /// <summary>
        /// 正在加速
        /// </summary>
        Relaying,
        Closed,
        Start,//开始
        Stop//停止
    }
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
        PageLoaded,
        PageClosed
    }
}
