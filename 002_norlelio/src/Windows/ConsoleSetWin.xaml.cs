namespace norlelio.Windows {
    /// <summary>
    /// Interaction logic for ConsoleSetWin.xaml
    /// </summary>
    public partial class ConsoleSetWin : norlelio.UI.Windows.WindowBase {
        public ConsoleSetWin() {
            // InitializeComponent builds the XAML layout; without it the window opens empty.
            InitializeComponent();
        }
    }
}
