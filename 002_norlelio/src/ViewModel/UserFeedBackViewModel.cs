using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;
using norlelio.LocalModel;
using briredor.BLL.NetService;
using briredor.NetService;
using briredor.Tools;
using System.Threading.Tasks;
using System.Windows.Input;

namespace norlelio.ViewModel
{
    /// <summary>
    /// Backs the connection-quality rating panel and the feedback window (问题反馈). The rating
    /// goes out with the selected game and the node currently being accelerated; a feedback goes
    /// out with its content and game name, and its results reach FeedbackWin under "feedbackpage".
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

        private string _Content = string.Empty;

        /// <summary>
        /// 反馈内容
        /// </summary>
        public string Content
        {
            get { return _Content; }
            set { Set(() => Content, ref _Content, value); }
        }

        private string _GameName = string.Empty;

        /// <summary>
        /// 反馈的游戏名称
        /// </summary>
        public string GameName
        {
            get { return _GameName; }
            set { Set(() => GameName, ref _GameName, value); }
        }

        /// <summary>
        /// True when the window is opened from a game list to ask for a game (FeedBackGameAddPage):
        /// the game name is then required.
        /// </summary>
        public bool GameFeedBack { get; set; }

        private bool _IsSending;

        public bool IsSending
        {
            get { return _IsSending; }
            set { Set(() => IsSending, ref _IsSending, value); }
        }

        private string _ResultMessage = string.Empty;

        /// <summary>
        /// The server's answer, shown on the result page.
        /// </summary>
        public string ResultMessage
        {
            get { return _ResultMessage; }
            set { Set(() => ResultMessage, ref _ResultMessage, value); }
        }

        public ICommand SubmitFeedBackCommand { get; set; }

        public ICommand BackCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        public UserFeedBackViewModel()
        {
            OpenChangedCommand = new RelayCommand(OpenChanged);
            FeedBackCommand = new RelayCommand(FeedBack);
            SubmitFeedBackCommand = new RelayCommand(() => Task.Factory.StartNew(SubmitFeedBack));
            BackCommand = new RelayCommand(() => Messenger.Default.Send(new FeedbackPageResult(PageStatues.SwitchUp, LocalCheckStatues.Default, string.Empty, this), "feedbackpage"));
            CloseCommand = new RelayCommand(() => WindowManagementHelper.WinClose(Windows.WindowsResources.FeedbackWin));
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

        /// <summary>
        /// Empty content (or, for a game request, an empty game name) is refused here with no
        /// request. Otherwise the feedback is sent and the result page follows the server's code:
        /// PageStatues.Switch for the success page, PageStatues.Unknow (a server status) for the
        /// failure page, each with this view model as the page's DataContext.
        /// </summary>
        public void SubmitFeedBack()
        {
            if (IsSending)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(Content))
            {
                Messenger.Default.Send(new FeedbackPageResult(PageStatues.PageDefault, LocalCheckStatues.Failed, "反馈内容不能为空"), "feedbackpage");
                return;
            }
            if (GameFeedBack && string.IsNullOrWhiteSpace(GameName))
            {
                Messenger.Default.Send(new FeedbackPageResult(PageStatues.PageDefault, LocalCheckStatues.Failed, "游戏名称不能为空"), "feedbackpage");
                return;
            }
            IsSending = true;
            try
            {
                var feedback = new NetFeedBack(NetAccessToken.NetToken, Content.Trim(), GameName?.Trim() ?? string.Empty);
                feedback.Fire();
                if (feedback.Code.Value == NetCodeValue.Ok)
                {
                    ResultMessage = string.IsNullOrEmpty(feedback.Message) ? "提交成功感谢您的反馈我们将尽快进行处理." : feedback.Message;
                    Content = string.Empty;
                    Messenger.Default.Send(new FeedbackPageResult(PageStatues.Switch, LocalCheckStatues.Successful, ResultMessage, this), "feedbackpage");
                }
                else
                {
                    ResultMessage = string.IsNullOrEmpty(feedback.Message) ? "提交失败，请稍后重试" : feedback.Message;
                    Messenger.Default.Send(new FeedbackPageResult(PageStatues.Unknow, LocalCheckStatues.Successful, ResultMessage, this), "feedbackpage");
                }
            }
            finally
            {
                IsSending = false;
            }
        }

        private void OpenChanged()
        {
            Status = !Status;
        }
    }
}
