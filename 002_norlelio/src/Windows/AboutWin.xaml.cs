using briredor.Tools;
using norlelio.UI.Windows;

namespace norlelio.Windows
{
    /// <summary>
    /// 关于我们: the client's version and the way to the official site.
    /// </summary>
    public partial class AboutWin : WindowBase
    {
        public AboutWin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The version of the running client.
        /// </summary>
        public string Version { get; } = Snippets.GetVersion();
    }
}
