using System.Windows.Controls;
using briredor;
using System.Windows.Forms;
using norlelio.Controllers;
using norlelio.Properties;
using norlelio.Models;
using System.Windows;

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
