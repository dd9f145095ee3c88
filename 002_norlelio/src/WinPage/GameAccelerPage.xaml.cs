/*
 * Drives one acceleration from the page's creation to its end. The constructor picks the game and
 * registers for Messenger events under that game's token before it starts the acceleration.
 * OnAccelerateEvent then maps each event, on the UI thread, onto the shared LocalNode state and
 * the status text. Running starts the clock and delay timers. Stop, or any event not listed, goes
 * through BackToList, which calls DisposeTimers and leaves the page. The delay shown comes from
 * KKEyeController's data while it runs, and otherwise from a TCP ping.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using briredor.BLL.Mode;
using briredor.Tools;
using norlelio.BLL.AcceleService;
using norlelio.BLL.Model;
using norlelio.UI.Command;
using norlelio.ViewModel;
using norlelio.Windows;

namespace norlelio.WinPage
{
    /// <summary>
    /// The game being accelerated: starts the acceleration of the node chosen (LocalNode), shows
    /// each step, then the game, node, mode, time and live delay. A failure or a stop sends the
    /// main window back to "UserGameList".
    /// </summary>
    public partial class GameAccelerPage : Page
    {
        /// <summary>
        /// Fixed for the page's life, so the constructor and DisposeTimers use the same token.
        /// </summary>
        private readonly GameInfo card;
        private readonly string token;
        /// <summary>
        /// Both are DispatcherTimers, so their ticks run on the UI thread and can set the text
        /// blocks directly; neither starts before Running.
        /// </summary>
        private readonly DispatcherTimer timeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private readonly DispatcherTimer delayTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        /// <summary>
        /// Set in Running; the clock shows DateTime.Now minus this value.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Null until the Running event arrives; DelayTimer_Tick does nothing while it is null.
        /// </summary>
        private briredor.BLL.Model.LocalGameInfo running;

        /// <summary>
        /// Both handlers are registered before AccelerateStart is called, so an event raised while
        /// the acceleration is starting already reaches this page.
        /// </summary>
        public GameAccelerPage()
        {
            InitializeComponent();
            // The card's game names the Messenger token of this acceleration.
            card = ViewModelLocator.LocalNode.CurrentGameCard?.DataContext as GameInfo ?? ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo;
            token = AccelerateServer.CardToken(card);
            timeTimer.Tick += TimeTimer_Tick;
            delayTimer.Tick += DelayTimer_Tick;
            Messenger.Default.Register<AccelerateEventArgs>(this, token, OnAccelerateEvent);
            KKEyeController.KKEyesDataChanged += KKEyeController_KKEyesDataChanged;
            // The state shows checking from the start, before any event has arrived.
            ViewModelLocator.LocalNode.AccelerateState = AccelerateStatus.Checking;
            AccelerateHeleper.AccelerateStart(card);
        }

        /// <summary>
        /// Stops the timers and stops listening for this acceleration's events.
        /// </summary>
        public void DisposeTimers()
        {
            // KKEyesDataChanged is reached through the type, so it is a static event, and its
            // subscription keeps this page reachable until it is removed here.
            timeTimer.Stop();
            delayTimer.Stop();
            Messenger.Default.Unregister<AccelerateEventArgs>(this, token);
            KKEyeController.KKEyesDataChanged -= KKEyeController_KKEyesDataChanged;
        }

        private void OnAccelerateEvent(AccelerateEventArgs e)
        {
            // Events may arrive on any thread; CheckBeginInvokeOnUI moves the handler onto the UI
            // thread, or runs it directly when it is already there.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // An exception in a handler is logged here instead of escaping into the
                // dispatcher.
                try
                {
                    switch (e.Event)
                    {
                        case AccelerateEvent.Checking:
                        case AccelerateEvent.CheckBestNode:
                            ViewModelLocator.LocalNode.AccelerateState = AccelerateStatus.Checking;
                            statustext.Text = "正在检测...";
                            break;
                        case AccelerateEvent.Clearing:
                        case AccelerateEvent.AccelerateInit:
                        case AccelerateEvent.Starting:
                        case AccelerateEvent.GameNodeInfo:
                            ViewModelLocator.LocalNode.AccelerateState = AccelerateStatus.STARTING;
                            statustext.Text = "正在启动加速..." + (e.Message ?? "");
                            break;
                        // This failure is only logged; the page and state stay as they are.
                        case AccelerateEvent.WPFDelCallOutsFailed:
                            ErrorHelper.ErrorPutting(new Exception(e.Event.ToString()), "GameAccelerPage");
                            break;
                        case AccelerateEvent.Running:
                            Running(e.GameInfo, e.Message);
                            break;
                        case AccelerateEvent.Stop:
                            BackToList(null);
                            break;
                        // Any event not listed here, such as HasOne or GameNodeNoneError, ends the
                        // acceleration view and shows the text from FailureMessage.
                        default:
                            BackToList(FailureMessage(e.Event));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.ErrorPutting(ex, "GameAccelerPage");
                }
            });
        }

        private void Running(briredor.BLL.Model.LocalGameInfo game, string filterAddress)
        {
            running = game;
            ViewModelLocator.LocalNode.AccelerateState = AccelerateStatus.RUNNING;
            // This is a reference assignment, so pointing SelectGamenNodeSource at another node
            // later does not change the node recorded as accelerated.
            ViewModelLocator.LocalNode.CurrentAccelerGamenNodeSource = ViewModelLocator.LocalNode.SelectGamenNodeSource;
            statustext.Text = "加速中";
            nodename.Text = game.NodeName;
            modename.Text = game.ModeType.GetDescription();
            // The clock counts from the Running event, not from the page's creation.
            startTime = DateTime.Now;
            timeTimer.Start();
            delayTimer.Start();
            if (game.IsConsoleGame)
            {
                // The console is pointed at the filter address by hand.
                WindowManagementHelper.WinShow<ConsoleSetWin>(WindowsResources.ConsoleSetWin, WindowsResources.AccelerMain, true, AccelerateHeleper.Instance);
            }
        }

        /// <summary>
        /// The acceleration did not start or was stopped: the list comes back and, with a message,
        /// the cause is shown.
        /// </summary>
        private void BackToList(string message)
        {
            // Timers and subscriptions are released first, so no later tick or event reaches the
            // page after it has left.
            DisposeTimers();
            // NORMAL, or the state of another game's acceleration still running.
            ViewModelLocator.LocalNode.AccelerateState = AccelerateHeleper.Instance.Status;
            // The page is switched only while this page is still shown, so a late event does not
            // pull the user away from a page they have moved to.
            if (ViewModelLocator.AccelerMain.AccelerCurrentPage == this)
            {
                ViewModelLocator.AccelerMain.AccelerCurrentPage = ViewModelLocator.AccelerMain.AccelerPages["UserGameList"];
            }
            // Stop passes null, so a stop shows no message.
            if (message != null)
            {
                ViewModelLocator.MessageWin.Message = message;
                WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.AccelerMain, true, ViewModelLocator.MessageWin);
            }
        }

        /// <summary>
        /// Several events share one text. Any event not listed gets the general text with the enum
        /// name in brackets appended.
        /// </summary>
        private static string FailureMessage(AccelerateEvent failure)
        {
            switch (failure)
            {
                case AccelerateEvent.HasOne:
                    return "已有游戏正在加速,请先停止加速。";
                case AccelerateEvent.GameDetailNoneError:
                    return "获取游戏信息失败,请稍后重试。";
                case AccelerateEvent.GameNodeNoneError:
                case AccelerateEvent.GameDetailNotAnynoneError:
                    return "当前没有可用的节点,请稍后重试。";
                case AccelerateEvent.DefaultGatewayNoneError:
                    return "未找到默认网关,请检查网络连接。";
                case AccelerateEvent.AccelerateNetCardError:
                    return "当前加速模式不可用,请切换其他模式。";
                case AccelerateEvent.WPFAddCallOutsFailed:
                case AccelerateEvent.WPFMonitorFailed:
                case AccelerateEvent.DirverStatus:
                    return "加速驱动启动失败,请重试或使用网络工具修复。";
                default:
                    return $"加速失败,请稍后重试。({failure})";
            }
        }

        private void TimeTimer_Tick(object sender, EventArgs e)
        {
            // hh is only the hours part of the TimeSpan, so 1 day 2 h 3 min 4 s shows as 02:03:04.
            acceltime.Text = (DateTime.Now - startTime).ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// The monitor button follows the monitor, which starts after Running. Without the
        /// monitor, the delay is a TCP connect to the node every few seconds.
        /// </summary>
        private void DelayTimer_Tick(object sender, EventArgs e)
        {
            kkeyesbutton.IsEnabled = KKEyeController.IsRun;
            // While the monitor runs, its event sets the delay instead. The ping is also skipped
            // before Running and when the port is not an integer: "8080" is pinged, while "" or
            // null returns here.
            if (KKEyeController.IsRun || running == null || !int.TryParse(running.Port, out _))
                return;
            // The address is copied into locals, so the background ping uses this tick's values
            // even if running changes meanwhile.
            string ip = running.IP;
            string port = running.Port;
            // The ping runs off the UI thread. Its continuation runs on the captured UI context,
            // where it sets the text, showing "--" when the average is negative.
            Task.Factory.StartNew(() => Snippets.GetTcpPing(ip, port, 1)).ContinueWith(t =>
            {
                delay.Text = t.Result.Average < 0 ? "--" : $"{t.Result.Average}ms";
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void KKEyeController_KKEyesDataChanged(object sender, KKEventArs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Same rule as the ping: a negative average shows "--".
                delay.Text = e.Data.avg_delay < 0 ? "--" : $"{e.Data.avg_delay}ms";
            });
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            // The page does not leave here; it leaves only when a Stop event reaches
            // OnAccelerateEvent.
            CustomCommands.GameAccelerStopCommand?.Execute(null);
        }

        private void KKEyes_Click(object sender, RoutedEventArgs e)
        {
            WindowManagementHelper.WinShow<KKEyesWin>(WindowsResources.KKeyesWin, WindowsResources.AccelerMain, false);
        }
    }
}
