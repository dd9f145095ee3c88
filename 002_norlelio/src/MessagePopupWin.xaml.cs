/*
 * Popup bound to UserMessager that places itself at the bottom-right of the work area on Loaded,
 * using a storyboard. It closes itself 15 seconds after the storyboard completes.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Timers;
using norlelio.ViewModel;

namespace norlelio
{
    /// <summary>
    /// 消息弹出窗口
    /// </summary>
    public partial class MessagePopupWin
    {
        public MessagePopupWin()
        {
            InitializeComponent();

            Loaded += MessagePopupWin_Loaded;
        }

        private void MessagePopupWin_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = ViewModelLocator.UserMessager;

            var win = sender as MessagePopupWin;

            // Example with a 1920x1040 work area and a 300x200 window: right = 1620, left = 1636
            // and top = 1040 - 200 + 16 = 856. The window then overhangs the right and bottom
            // edges by 16.
            var right = SystemParameters.WorkArea.Right - win.ActualWidth;
            var bottom = SystemParameters.WorkArea.Bottom;
            var left = right + 16;
            var top = bottom - win.ActualHeight + 16;

            // The keyframes are discrete, so Top stays at bottom, below the work area, for the
            // first second and then jumps to top. There is no gradual slide.
            var topAnimation = new DoubleAnimationUsingKeyFrames();
            topAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(bottom, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
            topAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(top, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1))));

            var leftAnimation = new DoubleAnimationUsingKeyFrames();
            leftAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(left, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));

            // The window stays collapsed for the first second and becomes visible at the same
            // moment Top jumps.
            var visibilityAnimation = new ObjectAnimationUsingKeyFrames();
            visibilityAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame(Visibility.Collapsed, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
            visibilityAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame(Visibility.Visible, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1))));

            // After completion the animated Top, Left and Visibility values hold their final
            // frames, since FillBehavior is left at its default.
            var storyboard = new Storyboard();
            storyboard.Completed += Storyboard_Completed;

            Storyboard.SetTarget(topAnimation, win);
            Storyboard.SetTarget(leftAnimation, win);
            Storyboard.SetTarget(visibilityAnimation, win);

            Storyboard.SetTargetProperty(topAnimation, new PropertyPath(TopProperty.Name));
            Storyboard.SetTargetProperty(leftAnimation, new PropertyPath(LeftProperty.Name));
            Storyboard.SetTargetProperty(visibilityAnimation, new PropertyPath(VisibilityProperty.Name));

            storyboard.Children.Add(topAnimation);
            storyboard.Children.Add(leftAnimation);
            storyboard.Children.Add(visibilityAnimation);

            storyboard.Begin();
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            // The System.Timers.Timer fires on a thread-pool thread, so Close is marshalled to the
            // UI thread through the dispatcher. The timer is disposed in its first Elapsed, so
            // AutoReset never causes a second firing.
            var closedTimer = new Timer(15 * 1000) { AutoReset = true };
            closedTimer.Elapsed += (o, s) =>
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { Close(); }));
                closedTimer.Dispose();
            };
            closedTimer.Start();
        }
    }
}
