/*
 * Maps each region to a fixed integer value, with a Chinese display name held in a
 * DescriptionAttribute, so reordering members leaves the stored numbers unchanged.
 */
using System.ComponentModel;

namespace norlelio.LocalModel
{
    public enum SiteType
    {
        [Description("默认")]
        Default = 0,
        [Description("台湾省")]
        TW = 55003,
        [Description("香港")]
        HK = 55010,
        [Description("东京")]
        JP = 55001,
        [Description("首尔")]
        KR = 55002,
        [Description("澳洲")]
        AU = 55008,
        [Description("北美")]
        US = 55007,
        [Description("莫斯科")]
        RU = 55006,
        [Description("欧洲")]
        EUR = 55005,
        [Description("东南亚")]
        SEA = 55004,
        /// <summary>
        /// Closed is -1, below Default and every region value.
        /// </summary>
        [Description("关闭")]
        Closed = -1
    }
}
