namespace norlelio.LocalModel
{
    /// <summary>
    /// 游戏源加载状态
    /// </summary>
    public enum GameSourceLoadStatus
    {
        /// <summary>
        /// 正在加载
        /// </summary>
        Loading,
        /// <summary>
        /// 加载完成
        /// </summary>
        Loaded,
        /// <summary>
        /// 加载失败
        /// </summary>
        Failed
    }
}
