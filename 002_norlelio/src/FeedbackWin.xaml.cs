/*
 * Hosts the feedback pages in a Frame and switches them in response to messages. The constructor
 * subscribes to FeedbackPageResult messages sent with the "feedbackpage" token and reloads the
 * form page on every DataContext change. A message either slides in a text notice or swaps the
 * frame to a success, failed or form page, each marshalled to the UI thread. ShowFormPage picks
 * the game-request or the general form from the view model, and ShowPage hands each page a
 * DataContext, falling back to the window's own.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using norlelio.UI.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace norlelio
{
    /// <summary>
    /// FeedbackWin.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackWin : WindowBase
    {
        public FeedbackWin()
        {
            InitializeComponent();
            // Failed local checks sent with the "feedbackpage" token show a notice; a sent
            // feedback switches to its result page, and SwitchUp goes back to the form.
            Messenger.Default.Register<LocalModel.FeedbackPageResult>(this, "feedbackpage", rest =>
            {
                // A failed local check takes precedence over PageState: only the notice is shown,
                // and the current page stays.
                if (rest.LocalCheck == LocalModel.LocalCheckStatues.Failed)
                {
                    PushMessageBegin(rest.Message);
                }
                else if (rest.PageState == LocalModel.PageStatues.Switch)
                {
                    // Switch shows the success page and Unknow shows the failed page; any
                    // PageState not tested here does nothing.
                    DispatcherHelper.CheckBeginInvokeOnUI(() => ShowPage(new WinPage.FeedBackSuccessPage(), rest.PageDataContext));
                }
                else if (rest.PageState == LocalModel.PageStatues.Unknow)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => ShowPage(new WinPage.FeedBackFailedPage(), rest.PageDataContext));
                }
                else if (rest.PageState == LocalModel.PageStatues.SwitchUp)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(ShowFormPage);
                }
            });
            // Giving the window a new view model always shows the form page again, replacing any
            // result page left from before.
            DataContextChanged += (s, e) => ShowFormPage();
        }

        /// <summary>
        /// The form the window was opened for: a game request from the game lists, the general
        /// feedback from the menu.
        /// </summary>
        private void ShowFormPage()
        {
            var feedback = DataContext as ViewModel.UserFeedBackViewModel;
            // A DataContext that is null or not a UserFeedBackViewModel gets the general
            // FeedBackPage. The cast to Page gives both branches of the conditional one type.
            ShowPage(feedback != null && feedback.GameFeedBack ? (Page)new WinPage.FeedBackGameAddPage() : new WinPage.FeedBackPage(), DataContext);
        }

        /// <summary>
        /// A page in a Frame does not inherit the window's DataContext, so it is given its own.
        /// </summary>
        private void ShowPage(Page page, object dataContext)
        {
            // Callers that pass null, such as ShowFormPage when DataContext is null, fall back to
            // the window's DataContext.
            page.DataContext = dataContext ?? DataContext;
            FeedbackFrame.Content = page;
        }
        /// <summary>
        /// 消息数据源
        /// </summary>
        public string PushMessage
        {
            get { return (string)GetValue(PushMessageProperty); }
            set { SetValue(PushMessageProperty, value); }
        }
        /// <summary>
        /// Defaults to an empty string until PushMessageBegin sets it.
        /// </summary>
        public static readonly DependencyProperty PushMessageProperty = DependencyProperty.Register("PushMessage", typeof(string), typeof(FeedbackWin), new PropertyMetadata(""));
        public void PushMessageBegin(string message)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Null or empty messages are ignored, so no empty notice is animated.
                if (string.IsNullOrEmpty(message)) return;
                PushMessage = message;
                //创建动画
                ThicknessAnimationUsingKeyFrames thicknessAnimation = new ThicknessAnimationUsingKeyFrames();
                // Key frames move the top margin from 30 to 0 within 0.1 s, hold it at 0 until 4
                // s, then return it to 30 by 5 s, so each notice runs for 5 seconds.
                thicknessAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 30, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
                thicknessAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 0, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.100))));
                thicknessAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 0, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4))));
                thicknessAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 30, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(5))));
                Storyboard storyboard = new Storyboard();
                Storyboard.SetTarget(thicknessAnimation, pushmessagebox);
                // Grid.MarginProperty is the inherited FrameworkElement margin, so this animates
                // pushmessagebox's Margin.
                Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(Grid.MarginProperty));
                storyboard.Children.Add(thicknessAnimation);
                // Each call builds a new storyboard. Starting one while another runs replaces the
                // earlier animation of the same Margin, and the 5-second timeline starts again.
                storyboard.Begin();
            });
        }
    }
}
