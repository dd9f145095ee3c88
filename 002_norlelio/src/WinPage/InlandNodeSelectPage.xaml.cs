/*
 * Inland node-selection page that builds its child pages when their host frames receive a data
 * context. Each frame handler puts a new NodeSelectPage or InlandAreaSelect into the frame,
 * sharing the frame's data context. The node click command checks only that a game area is chosen,
 * and shows a message window if it is not.
 */
namespace norlelio.WinPage
{
    using System.Windows.Controls;
    using System.Windows;
    using GalaSoft.MvvmLight.Command;
    using System.Windows.Input;

    using norlelio.ViewModel;
    using briredor.Tools;

    /// <summary>
    /// InlandNodeSelectPage.xaml 的交互逻辑
    /// </summary>
    public partial class InlandNodeSelectPage : Page
    {
        /// <summary>
        /// 游戏测速命令
        /// </summary>
        public RelayCommand NodeClickCommand { get; set; }

        public InlandNodeSelectPage()
        {
            this.CommandBindings.Add(new CommandBinding((NodeClickCommand = new RelayCommand(this.NodeClick))));
            InitializeComponent();
        }

        /// <summary>
        /// 节点列表点击操作
        /// </summary>
        private void NodeClick()
        {
            // With no area chosen, a message window opens over the node-selection window and the
            // method returns. With an area chosen, nothing else happens here.
            if (ViewModelLocator.LocalNode.SelectGamenNodeSource.SelectGameAreaInfo == null)
            {
                var msg = ViewModelLocator.MessageWin;
                msg.Message = "请先选择游戏大区";
                WindowManagementHelper.WinShow<MessageWin>(Windows.WindowsResources.MessageWin, Windows.WindowsResources.SelectNodeWin, true, msg);
                return;
            }
        }

        /// <summary>
        /// Every data-context change builds a fresh page, so any state in the previous page is
        /// dropped.
        /// </summary>
        private void InlandNodeSelectPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as Frame).Content = new NodeSelectPage { DataContext = (sender as Frame).DataContext };
        }

        private void Inlandareaframe_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as Frame).Content = new InlandAreaSelect { DataContext = (sender as Frame).DataContext };
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as list boxes. Events whose
            // source is not exactly a TabControl are marked handled so they stop routing upward
            // from here.
            if (e.Source.GetType() != typeof(TabControl))
            { 
                e.Handled = true; 
            } 
        }
    }
}
