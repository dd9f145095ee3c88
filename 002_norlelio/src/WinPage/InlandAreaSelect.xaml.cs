/*
 * Area picker for inland games. It exposes an area-name keyword as a dependency property and a
 * command that refreshes the shared selected node. When the command runs, it replaces
 * ViewModelLocator.LocalNode.SelectGamenNodeSource with a field-by-field copy of itself, then runs
 * the shared area-page-changed command if one is set.
 */
namespace norlelio.WinPage
{
    using System.Windows.Controls;
    using System.Windows;
    using GalaSoft.MvvmLight.Command;
    using System.Windows.Input;

    using norlelio.ViewModel;
    using norlelio.UI.Command;

    /// <summary>
    /// InlandAreaSelect.xaml 的交互逻辑
    /// </summary>
    public partial class InlandAreaSelect : Page
    {
        public static readonly DependencyProperty AreaNameKeyProperty =
     DependencyProperty.Register("AreaNameKey",
                                  typeof(string),
                                  typeof(InlandAreaSelect), new PropertyMetadata(""));
        /// <summary>
        /// 大区名称关键字
        /// </summary>
        public string AreaNameKey
        {
            get { return (string)this.GetValue(AreaNameKeyProperty); }
            set { this.SetValue(AreaNameKeyProperty, value); }
        }

        public InlandAreaSelect()
        {
            // The command is created before InitializeComponent because ArecaChangedCommand raises
            // no change notification, so bindings in the markup must find it already set.
            this.CommandBindings.Add(new CommandBinding((ArecaChangedCommand = new RelayCommand(this.ArecaChanged))));
            this.InitializeComponent();
            this.DataContextChanged += this.InlandAreaSelect_DataContextChanged;
        }

        private void ArecaChanged()
        {
            // The current node must not be null here, because all of its fields are read without a
            // check.
            LocalGameNode node = ViewModelLocator.LocalNode.SelectGamenNodeSource;
            // The copy carries the same ten values, so the property gets a new object reference
            // even though no value differs.
            ViewModelLocator.LocalNode.SelectGamenNodeSource = new LocalGameNode
            {
                Delay = node.Delay,
                Domain = node.Domain,
                GameInfo = node.GameInfo,
                IP = node.IP,
                LossRate = node.LossRate,
                Mode = node.Mode,
                NodeName = node.NodeName,
                User_Connected = node.User_Connected,
                SelectGameAreaInfo = node.SelectGameAreaInfo,
                Port = node.Port
            };
            // If AreaPageChangedCommand has not been assigned, the null-conditional call skips it.
            // Otherwise it runs with a null parameter.
            CustomCommands.AreaPageChangedCommand?.Execute(null);
        }

        /// <summary>
        /// 数据源变化
        /// </summary>
        /// <param name="sender">DataSource</param>
        /// <param name="e">DataSource</param>
        private void InlandAreaSelect_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 游戏内部区域变化
        /// </summary>
        public RelayCommand ArecaChangedCommand { get; set; }

    }
}
