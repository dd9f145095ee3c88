namespace norlelio.UI.RadioButton
{
    /// <summary>
    /// The radio button of the game lists' type bars (the platform button opens its menu).
    /// </summary>
    public class UnderlineRadioButton : System.Windows.Controls.RadioButton
    {
    }
}
