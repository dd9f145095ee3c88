namespace norlelio.UI.ListBox
{
    /// <summary>
    /// An item of the type bars (game types, hall filters): TypeDes is the text shown for it and
    /// GameType the filter it stands for (a key, or the keys of a platform).
    /// </summary>
    public class RadioBottonListItem : System.Windows.Controls.ListBoxItem
    {
        public string TypeDes { get; set; }

        public object GameType { get; set; }
    }
}
