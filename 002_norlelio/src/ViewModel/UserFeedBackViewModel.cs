using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using norlelio.UI.Extension;
using briredor.NetLog;
using briredor.NetModel;
using briredor.NetService;
using briredor.Properties;
using briredor.Tools;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace norlelio.ViewModel
{
    /// <summary>
    /// Backs the connection-quality rating panel. The rating goes out with the selected game and
    /// the node currently being accelerated.
    /// </summary>
    public class UserFeedBackViewModel : ViewModelBase
    {
        private bool _Status = false;

        public bool Status
        {
            get { return _Status; }
            set
            {
                Set(() => Status, ref _Status, value);
            }
        }

        private int _FeedType;

        public int FeedType
        {
            get { return _FeedType; }
            set
            {
                Set(() => FeedType, ref _FeedType, value);
            }
        }

        private bool _IsShow = true;

        public bool IsShow
        {
            get { return _IsShow; }
            set
            {
                Set(() => IsShow, ref _IsShow, value);
            }
        }

        public ICommand OpenChangedCommand { get; set; }

        public ICommand FeedBackCommand { get; set; }

        public UserFeedBackViewModel()
        {
            OpenChangedCommand = new RelayCommand(OpenChanged);
            FeedBackCommand = new RelayCommand(FeedBack);
            // The rating starts at 1 until the view changes it.
            this.FeedType = 1;
        }

        /// <summary>
        /// The panel closes and the thank-you message appears before anything is sent, so the user
        /// sees it whether or not the report goes through. Sending runs off the UI thread and any
        /// failure is dropped silently.
        /// </summary>
        private void FeedBack()
        {
            this.IsShow = false;
            ViewModelLocator.MessageWin.Message = "提交成功感谢您的反馈我们将尽快进行处理.";
            DispatcherHelper.CheckBeginInvokeOnUI(() => WindowManagementHelper.WinShow<MessageWin>(Windows.WindowsResources.MessageWin, Windows.WindowsResources.AccelerMain, true, ViewModelLocator.MessageWin));
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var select_game_info = ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo;
                    var accler_game_node = ViewModelLocator.LocalNode.CurrentAccelerGamenNodeSource;

                    // Game ID comes from the selected node, but IP comes from the node currently
                    // accelerating.
                    new NetQuality(ViewModelLocator.UserLogInfo.UserInfo.Token, select_game_info.ID, FeedType, accler_game_node.IP).Fire();
                }
                catch { }
            });
        }

        private void OpenChanged()
        {
            Status = !Status;
        }
    }
}
