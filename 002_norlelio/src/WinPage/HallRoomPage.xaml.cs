/*
 * Passes room keyword input on a hall room page to the shared current-hall view model, and hides a
 * tooltip popup shortly after it opens. The keyword is a bindable dependency property that the
 * change command reads each time it runs.
 */
using norlelio.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;

namespace norlelio.WinPage
{
    /// <summary>
    /// HallRoomPage.xaml 的交互逻辑
    /// </summary>
    public partial class HallRoomPage : Page
    {
        public RelayCommand<object> RoomKeywordChangedCommand { set; get; }
        public static readonly DependencyProperty RoomKeywordProperty = DependencyProperty.Register("RoomKeyword", typeof(string), typeof(HallRoomPage), new PropertyMetadata(""));

        public string RoomKeyword
        {
            get { return (string)GetValue(RoomKeywordProperty); }
            set { SetValue(RoomKeywordProperty, value); }
        }

        public HallRoomPage()
        {
            RoomKeywordChangedCommand = new RelayCommand<object>(RoomKeywordChanged, false);
            InitializeComponent();
        }

        private void RoomKeywordChanged(object item)
        {
            ViewModelLocator.CurrentHall.SelectRoom(RoomKeyword);

        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            // A one-shot timer fires once after 1500 ms on a thread-pool thread and clears the
            // view model's ToolTips flag. The infinite period keeps it from repeating.
            new System.Threading.Timer((a) =>
            {
                ViewModelLocator.CurrentHall.ToolTips = false;
            }, null, 1500, System.Threading.Timeout.Infinite);
        }
    }
}
