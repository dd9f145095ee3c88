namespace norlelio.UI.TextBlock
{
    /// <summary>
    /// The input box whose text a view model checks (the room password of PasswordAuthentification).
    /// </summary>
    public class InputValidationTextBlock : System.Windows.Controls.TextBox
    {
    }
}
