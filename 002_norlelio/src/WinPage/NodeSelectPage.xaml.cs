/*
 * Node list page. A selection copies the clicked node's network values into a new shared selected
 * node while keeping the current game and area. A double click marks the node choice as changed
 * and starts acceleration for the current game card.
 */
namespace norlelio.WinPage
{
    using System.Windows.Controls;
    using GalaSoft.MvvmLight.Command;
    using System.Windows.Input;

    using norlelio.ViewModel;
    using norlelio.UI.Command;

    /// <summary>
    /// NodeSelectPage.xaml 的交互逻辑
    /// </summary>
    public partial class NodeSelectPage : Page
    {
        public RelayCommand<object> NodeSelectionChangedCommand { get; set; }
        public RelayCommand<MouseButtonEventArgs> NodeClickCommand { get; set; }

        public NodeSelectPage()
        {
            this.CommandBindings.Add(new CommandBinding((NodeSelectionChangedCommand = new RelayCommand<object>(this.NodeSelectionChanged))));
            this.CommandBindings.Add(new CommandBinding((NodeClickCommand = new RelayCommand<MouseButtonEventArgs>(this.NodeClick))));
            InitializeComponent();
        }

        /// <summary>
        /// 节点列表点击操作
        /// </summary>
        /// <param name="e">参数</param>
        private void NodeClick(MouseButtonEventArgs e)
        {
            // ClickCount is 2 or more on double and faster repeated clicks. A single click does
            // nothing here.
            if (e.ClickCount >= 2)
            {
                // The flag is set first, so it is already true when the start command runs.
                ViewModelLocator.LocalNode.SelectNodeChanged = true;
                CustomCommands.GameAccelerStartCommand.Execute(ViewModelLocator.LocalNode.CurrentGameCard);
            }
        }

        private void NodeSelectionChanged(object item)
        {
            if (item != null)
            {
                // The item must be a LocalGameNode; otherwise as yields null and reading clicked's
                // fields throws.
                var clicked = item as LocalGameNode;
                var current = ViewModelLocator.LocalNode.SelectGamenNodeSource;
                // Eight values come from the clicked node, while GameInfo and SelectGameAreaInfo
                // are kept from the current selection, so picking a node never changes the chosen
                // game or area.
                ViewModelLocator.LocalNode.SelectGamenNodeSource = new LocalGameNode { Delay = clicked.Delay, GameInfo = current.GameInfo, IP = clicked.IP, LossRate = clicked.LossRate, Mode = clicked.Mode, Domain = clicked.Domain, NodeName = clicked.NodeName, User_Connected = clicked.User_Connected, SelectGameAreaInfo = current.SelectGameAreaInfo, Port = clicked.Port };
            }
        }
    }
}
