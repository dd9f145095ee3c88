namespace norlelio.LocalModel
{
    /// <summary>
    /// Values are implicit 0 to 3 and Json.NET writes enums as numbers by default, so reordering
    /// changes their meaning.
    /// </summary>
    public enum IMMsgType
    {
        /// <summary>
        /// 文本信息
        /// </summary>
        Text,
        /// <summary>
        /// 群系统消息
        /// </summary>
        GroupSystem,
        /// <summary>
        /// 分享信息
        /// </summary>
        ShareRoom,
        /// <summary>
        /// 公告信息
        /// </summary>
        Announcement
    }

    /// <summary>
    /// Implicit values 0 to 2; insert new members at the end.
    /// </summary>
    public enum IMPageElem
    {
        HallRoom,
        HallList,
        Room
    }
}
