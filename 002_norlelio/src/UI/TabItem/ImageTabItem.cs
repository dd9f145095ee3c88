namespace norlelio.UI.TabItem
{
    /// <summary>
    /// The tab of the message centre (its click handler looks for this type).
    /// </summary>
    public class ImageTabItem : System.Windows.Controls.TabItem
    {
    }
}
