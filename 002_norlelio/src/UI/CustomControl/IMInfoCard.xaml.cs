using norlelio.ViewModel;
using briredor.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// IMInfoCard.xaml 的交互逻辑
    /// </summary>
    public partial class IMInfoCard : UserControl
    {
        /// <summary>
        /// 选中色
        /// </summary>
        public Brush SelectedBrush
        {
            // The default is one brush instance shared by every IMInfoCard, parsed from the hex
            // string once when the type is initialized.
            get { return (Brush)GetValue(SelectedBrushProperty); }
            set { SetValue(SelectedBrushProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SelectedBrush.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register("SelectedBrush", typeof(Brush), typeof(IMInfoCard), new PropertyMetadata(new BrushConverter().ConvertFromString("#343747")));

        /// <summary>
        /// 加入房间按钮命令
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand JoinRoomCommand { get; set; }
        public IMInfoCard()
        {
            JoinRoomCommand = new GalaSoft.MvvmLight.Command.RelayCommand(JoinRoom);
            InitializeComponent();
        }
        /// <summary>
        /// 进入房间
        /// </summary>
        private void JoinRoom()
        {
            // The as-cast passes null to EnterIntoRoom when DataContext is not an IMRoom.
            ViewModelLocator.CurrentRoom.EnterIntoRoom(DataContext as IMRoom);
        }
    }
}
