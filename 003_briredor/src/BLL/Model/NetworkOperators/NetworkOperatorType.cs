using System.ComponentModel;

namespace briredor.BLL.Model.NetworkOperators
{
    /// <summary>
    /// The user's network operator, chosen in the settings (SystemConfig.NetworkOperator holds its
    /// number). A game without areas asks for its nodes with this number as operator_type.
    /// </summary>
    public enum NetworkOperatorType
    {
        [Description("自动")]
        Auto = 0,

        [Description("电信")]
        Telecom = 1,

        [Description("联通")]
        Unicom = 2,

        [Description("移动")]
        Mobile = 3,

        [Description("其他")]
        Other = 4,
    }
}
