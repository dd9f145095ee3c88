namespace briredor.BLL.Model.NetworkOperators
{
    /// <summary>
    /// The user's network operator, chosen in the settings (SystemConfig.NetworkOperator holds its
    /// number). A game without areas asks for its nodes with this number as operator_type.
    /// </summary>
    public enum NetworkOperatorType
    {
        Auto = 0,
        Telecom = 1,
        Unicom = 2,
        Mobile = 3,
        Other = 4,
    }
}
