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
            // Only failed results sent with the "feedbackpage" token show a notice; all others are
            // ignored.
            Messenger.Default.Register<LocalModel.FeedbackPageResult>(this, "feedbackpage", rest =>
            {
                if (rest.LocalCheck == LocalModel.LocalCheckStatues.Failed)
                {
                    PushMessageBegin(rest.Message);
                }
            });
        }
        /// <summary>
        /// 消息数据源
        /// </summary>
        public string PushMessage
        {
            get { return (string)GetValue(PushMessageProperty); }
            set { SetValue(PushMessageProperty, value); }
        }
        public static readonly DependencyProperty PushMessageProperty = DependencyProperty.Register("PushMessage", typeof(string), typeof(FeedbackWin), new PropertyMetadata(""));
        /// <summary>
        /// Safe to call from any thread, because the work is done on the UI thread.
        /// </summary>
        public void PushMessageBegin(string message)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // A null or empty message shows nothing and keeps the previous text.
                if (string.IsNullOrEmpty(message)) return;
                PushMessage = message;
                //创建动画
                ThicknessAnimationUsingKeyFrames thicknessAnimation = new ThicknessAnimationUsingKeyFrames();
                // Timeline: the box slides in from a top margin of 30 to 0 in 0.1 s, holds until 4
                // s, then slides back out by 5 s. Each message starts a new storyboard on the same
                // box.
                thicknessAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 30, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
                thicknessAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 0, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.100))));
                thicknessAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 0, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(4))));
                thicknessAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness(0, 30, 0, 0), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(5))));
                Storyboard storyboard = new Storyboard();
                Storyboard.SetTarget(thicknessAnimation, pushmessagebox);
                Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(Grid.MarginProperty));
                storyboard.Children.Add(thicknessAnimation);
                storyboard.Begin();
            });
        }
    }
}
