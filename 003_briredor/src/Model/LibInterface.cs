/*
 * Declares the enums for node selection, option state, service kind and usage kind, with
 * Description or JsonProperty attributes that carry their text forms.
 */
using System.ComponentModel;

namespace briredor.Model
{
    public enum SelectNodeType
    {
        [Description("自动优先")]
        auto = 0,
        [Description("历史优先")]
        history = 1,
    }

    /// <summary>
    /// 选优模式
    /// </summary>
    public enum OptionStatus
    {
        /// <summary>
        /// StartValue shares 0 with init, and TimeChanged shares 1 with set, so each pair compares
        /// equal; calling ToString on such a value may return either name of its pair.
        /// </summary>
        init = 0,
        set = 1,
        StartValue = 0,
        TimeChanged = 1,
    }

    public enum ServeType
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "overseas_game")]
        overseas_game = 0,

        [Newtonsoft.Json.JsonProperty(PropertyName = "domestic_game")]
        domestic_game = 1,

        [Newtonsoft.Json.JsonProperty(PropertyName = "goback")]
        goback = 2,

        [Newtonsoft.Json.JsonProperty(PropertyName = "tools")]
        tools = 3,
    }

    /// <summary>
    /// 使用类型
    /// </summary>
    public enum Usage_Type
    {
        /// <summary>
        /// Each Description string is the text form of a usage kind, e.g. Site is written as
        /// "site_mode" and Common_Pc as "common_pc".
        /// </summary>
        [System.ComponentModel.Description("game_mode")]
        Game = 0,

        [System.ComponentModel.Description("site_mode")]
        Site = 1,

        [System.ComponentModel.Description("update_mode")]
        Update = 2,

        [System.ComponentModel.Description("by_node")]
        By_Node = 3,

        [System.ComponentModel.Description("common_pc")]
        Common_Pc = 4,

        [System.ComponentModel.Description("vip")]
        VIP = 5,

        [System.ComponentModel.Description("svip")]
        SVIP = 6,
    }
}
