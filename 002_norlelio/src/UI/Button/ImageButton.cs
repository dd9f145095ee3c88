namespace norlelio.UI.Button
{
    /// <summary>
    /// The buttons of the title bar (the menu, the mail button): their handlers take this type.
    /// </summary>
    public class ImageButton : System.Windows.Controls.Button
    {
    }
}
