/*
 * Sets up a binding page and reports its failures in a sliding banner. On Loaded, the current
 * user's token is passed to the shared WeChatBinding view model. The window then subscribes to
 * LoginPageResult messages sent under a fixed messenger token. A failed result hands its message
 * to PushMessageBegin, which sets PushMessage and animates the pushmessagebox margin. Unloaded
 * removes the subscription using the same token.
 */
using norlelio.UI.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using norlelio.LocalModel;
using norlelio.ViewModel;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace norlelio.Windows
{
    /// <summary>
    /// WeChatBindingWin.xaml 的交互逻辑
    /// </summary>
    public partial class WeChatBindingWin : WindowBase
    {


        public static readonly DependencyProperty PushMessageProperty =
         DependencyProperty.Register("PushMessage", typeof(string), typeof(WeChatBindingWin), new PropertyMetadata(""));
        public string PushMessage
        {
            get { return (string)GetValue(PushMessageProperty); }
            set { SetValue(PushMessageProperty, value); }
        }

        public WeChatBindingWin()
        {
            InitializeComponent();
            this.Loaded += WeChatBindingWin_Loaded;
            this.Unloaded += WeChatBindingWin_Unloaded;
        }

        private void WeChatBindingWin_Unloaded(object sender, RoutedEventArgs e)
        {
            // The token string must match the one used in Register exactly, or the subscription
            // stays registered.
            Messenger.Default.Unregister<LoginPageResult>(this, "wechatbindigpage_win");
        }

        private void WeChatBindingWin_Loaded(object sender, RoutedEventArgs e)
        {
            // This dereferences UserLogInfo.UserInfo, so a user must be logged in before this
            // window loads.
            ViewModelLocator.WeChatBinding.SetToken(ViewModelLocator.UserLogInfo.UserInfo.Token);

            Messenger.Default.Register<LoginPageResult>(this, "wechatbindigpage_win", (rest) =>
            {
                // Either failure flag is enough to show the banner. Results with neither flag set
                // are ignored.
                if (rest.LocalCheck == LocalCheckStatues.Failed || rest.LoginState == LoginStatues.Failed)
                {
                    PushMessageBegin(rest.Message);
                }
            });
        }

        public void PushMessageBegin(string message)
        {
            // Marshals to the UI thread because the messenger may deliver on another thread, and
            // dependency properties and storyboards must be touched from the UI thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // A null or empty message leaves the current text in place and starts no
                // animation.
                if (string.IsNullOrEmpty(message))
                {
                    return;
                }
                PushMessage = message;

                // Traced keyframes: top margin 30 at 0 s, slides to 0 by 0.1 s, holds at 0 until 4
                // s, then returns to 30 at 5 s. The banner is fully in place for about 3.9 s.
                ThicknessAnimationUsingKeyFrames marginAnimation = new ThicknessAnimationUsingKeyFrames();
                marginAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 30, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
                marginAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 0, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.1))));
                marginAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 0, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4))));
                marginAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 30, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(5))));

                Storyboard storyboard = new Storyboard();
                Storyboard.SetTarget(marginAnimation, pushmessagebox);
                Storyboard.SetTargetProperty(marginAnimation, new PropertyPath("(FrameworkElement.Margin)"));
                storyboard.Children.Add(marginAnimation);

                // A new storyboard is built on every call. Begin uses the default
                // snapshot-and-replace handoff, so a second message restarts the slide from the
                // current margin.
                storyboard.Begin();
            });
        }


    }
}
