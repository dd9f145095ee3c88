using norlelio.LocalModel;
using norlelio.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// HallThumbnailCard.xaml 的交互逻辑
    /// </summary>
    public partial class HallThumbnailCard : UserControl
    {
        /// <summary>
        /// 边框开启
        /// </summary>
        public bool BorderEnbled
        {
            // Defaults to false, which makes JoinHallCommand do nothing.
            get { return (Boolean)GetValue(BorderEnbledProperty); }
            set { SetValue(BorderEnbledProperty, value); }
        }

        // Using a DependencyProperty as the backing store for BorderEnbled.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BorderEnbledProperty =
            DependencyProperty.Register("BorderEnbled", typeof(Boolean), typeof(HallThumbnailCard), new PropertyMetadata(false));

        /// <summary>
        /// 加入大厅
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand JoinHallCommand { get; set; }
        public HallThumbnailCard()
        {
            // Created before InitializeComponent because the property raises no change notice. The
            // command switches to the hall page only when the border is enabled and that page is
            // not already shown.
            JoinHallCommand = new GalaSoft.MvvmLight.Command.RelayCommand(JoinHall);
            InitializeComponent();
        }
        /// <summary>
        /// 加入大厅
        /// </summary>
        private void JoinHall()
        {
            //检查是否已经在大厅
            if (BorderEnbled && ViewModelLocator.IMAudio.MainPage != ViewModelLocator.IMAudio.VoicePages["HallRoomPage"])
            {
                //进入大厅界面
                //切换界面，显示大厅页面
                ViewModelLocator.IMAudio.MainPageChange(IMPageElem.HallRoom);
            }
        }
    }
}
