using System.ComponentModel;

namespace briredor.BLL.Model
{
    /// <summary>
    /// netmodule 使用模式
    /// </summary>
    public enum NetModeType
    {
        /// <summary>
        /// 自动选择
        /// </summary>
        [Description("自动")]
        Auto = 0,

        /// <summary>
        /// 模式一
        /// </summary>
        [Description("模式一")]
        KKWFP = 1,

        /// <summary>
        /// 模式二
        /// </summary>
        [Description("模式二")]
        WFPNoLocal = 2,

        /// <summary>
        /// 模式三
        /// </summary>
        [Description("模式三")]
        TAP = 3,

        /// <summary>
        /// 模式四
        /// </summary>
        [Description("模式四")]
        WFP = 4,
    }
}
