/*
 * Main accelerator window, driving page changes in ViewModelLocator.AccelerMain from commands. The
 * constructor creates relay commands, stores them in CustomCommands and binds them. Loaded creates
 * the tray icon, registers the window and hooks thread-message preprocessing, so a KK_Show posted
 * by a second launch brings the window back. Closing either hides the window to the tray or, after
 * any confirmations, disposes the tray icon, unregisters the window and broadcasts
 * "ProcessCleanup". TotrayExit decides between these paths, and the tray's exit item sets it.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using norlelio.BLL.AcceleService;
using norlelio.BLL.Model;
using norlelio.UI.Command;
using norlelio.UI.CustomControl;
using norlelio.UI.Windows;
using norlelio.ViewModel;
using norlelio.WinPage;
using briredor.BLL.Mode;
using briredor.Tools;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using MessageBoxResult = norlelio.ViewModel.MessageBoxResult;

namespace norlelio
{
	/// <summary>
	/// AccelerMainWin.xaml 的交互逻辑
	/// </summary>
	public partial class AccelerMainWin : WindowBase
	{
		/// <summary>
		/// Created in the Loaded handler, then hidden, disposed and set back to null by WinClearup.
		/// </summary>
		TaskbarIcon notifyIcon = null;
		/// <summary>
		/// Thread message id that EntryPoint posts from a second launch and that the preprocess
		/// handler compares against.
		/// </summary>
		public const uint KK_Show = 33008u;
		/// <summary>
		/// Commands are stored in CustomCommands and bound before InitializeComponent, so they
		/// exist when the XAML loads.
		/// </summary>
		public AccelerMainWin()
		{
			//命令绑定
			this.CommandBindings.Add(new CommandBinding(CustomCommands.AddGameChengedCommand = new RelayCommand<object>(AddGameChanged)));
			this.CommandBindings.Add(new CommandBinding(CustomCommands.DeleteCardCommand = new RelayCommand<object>(DeleteCard)));
			this.CommandBindings.Add(new CommandBinding(CustomCommands.GameAccelerStartedCommand = new RelayCommand<object>(GameAccelerStarted)));
			this.CommandBindings.Add(new CommandBinding(CustomCommands.GameAccelerStopCommand = new RelayCommand<object>(GameAccelerStop)));
			// The node choice starts with the card: its game goes to the accelerate page.
			this.CommandBindings.Add(new CommandBinding(CustomCommands.GameAccelerStartCommand = new RelayCommand<object>(card => GameAccelerStarted((card as FrameworkElement)?.DataContext))));
			//窗口拖动
			this.MouseMove += new MouseEventHandler(AccelerMainWin_MouseMove);
			InitializeComponent();
			this.DataContext = ViewModelLocator.AccelerMain;
			this.Loaded += new RoutedEventHandler(AccelerMainWin_Loaded);
		}
		/// <summary>
		/// When true, OnClosing really closes even if the tray option is on; a cancelled
		/// confirmation resets it to false.
		/// </summary>
		private bool TotrayExit { get; set; } = false;

		/// <summary>
		/// 窗体拖动的事件方法
		/// </summary>
		void AccelerMainWin_MouseMove(object sender, MouseEventArgs e)
		{
			// Dragging starts only while the left button is held, so other clicks reach the
			// controls.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				DragMove();
			}
		}
		/// <summary>
		/// 命令 加速中心游戏卡片点击
		/// </summary>
		/// <param name="game"></param>
		void GameAccelerStarted(object game)
		{
			// Nothing happens unless CheckUserInfo(true) passes.
			if (ViewModelLocator.UserLogInfo.CheckUserInfo(true))
			{
				// Closes the node selection window and shows a new GameAccelerPage bound to
				// LocalNode; MoveLocalGameInfo then runs on a background task.
				WindowManagementHelper.WinClose(Windows.WindowsResources.SelectNodeWin);
				ViewModelLocator.AccelerMain.AccelerCurrentPage = new GameAccelerPage() { DataContext = ViewModelLocator.LocalNode };
				Task.Factory.StartNew(() =>
				{
					ViewModelLocator.UserGamesInfo.MoveLocalGameInfo((GameInfo)game);
				});
			}
		}
		public void GameAccelerStop(object stopstatus)
		{
			try
			{
				// The reasons "stop_time", "mandatory_logout" and "reassign_node" stop without
				// asking. Null or any other value, "login_out" included, shows the warning first,
				// and Cancel aborts. For example, the tray stop passes null, so it always asks.
				if (stopstatus == null || (stopstatus.ToString() != "stop_time" && stopstatus.ToString() != "mandatory_logout" && stopstatus.ToString() != "reassign_node"))
				{
					if ((WindowManagementHelper.MessageBox<MessageWin>(Windows.WindowsResources.MessageWin, new MessageWinViewModel { Message = "游戏加速中该操作可能导致游戏断线", IsCancel = true }) as MessageWinViewModel).Result == MessageBoxResult.Cancel)
					{
						return;
					}
				}
				GameInfo game = ViewModelLocator.LocalNode.SelectGamenNodeSource.GameInfo;
				// Clears the current node, stops the page timers and returns to UserGameList on
				// the UI thread before AccelerateStop is called.
				ViewModelLocator.LocalNode.CurrentAccelerGamenNodeSource = null;
				(ViewModelLocator.AccelerMain.AccelerCurrentPage as GameAccelerPage)?.DisposeTimers();
				DispatcherHelper.CheckBeginInvokeOnUI(() => ViewModelLocator.AccelerMain.AccelerCurrentPage = ViewModelLocator.AccelerMain.AccelerPages["UserGameList"]);
				AccelerateHeleper.AccelerateStop();
				// "login_out" also logs the user out after acceleration stops.
				if (stopstatus != null && stopstatus.ToString() == "login_out")
				{
					ViewModelLocator.UserLogInfo.LogOut(true, false);
				}
			}
			catch (Exception ex) { ErrorHelper.ErrorPutting(ex, "GameAccelerStop"); }
		}
		void AddGameChanged(object game)
		{
			if (ViewModelLocator.UserLogInfo.CheckUserInfo(true))
			{
				AddGameCard item = game as AddGameCard;
				// The card's DataContext is the GameInfo added to the local list, and IsExists
				// marks the card as already added.
				item.IsExists = true;
				//更新添加列表
				ViewModelLocator.UserGamesInfo.AddLocalGameInfo((GameInfo)item.DataContext);
				// Switches to the game list unless acceleration is RUNNING with GameAccelerPage
				// showing, so an active accelerate page is kept. The "mygame" tab is selected in
				// both cases.
				if (ViewModelLocator.LocalNode.AccelerateState != AccelerateStatus.RUNNING || ViewModelLocator.AccelerMain.AccelerCurrentPage.GetType() != typeof(GameAccelerPage))
					ViewModelLocator.AccelerMain.AccelerCurrentPage = ViewModelLocator.AccelerMain.AccelerPages["UserGameList"];
				ViewModelLocator.AccelerMain.SetTabPage("mygame");
			}
		}
		/// <summary>
		/// Removes the game, and when no local games remain, shows the AddGame page.
		/// </summary>
		void DeleteCard(object card)
		{
			//更新添加列表
			ViewModelLocator.UserGamesInfo.DeleteLocalGameInfo(card as GameInfo);
			//打开添加游戏界面
			if (ViewModelLocator.UserGamesInfo.LocalGames.Count == 0)
				ViewModelLocator.AccelerMain.AccelerCurrentPage = ViewModelLocator.AccelerMain.AccelerPages["AddGame"];
		}
		/// <summary>
		/// 关闭窗口前的处理
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			try
			{
				// A real close happens when TotrayExit is set or the tray option is off; otherwise
				// the else branch hides the window.
				if (TotrayExit || !ViewModelLocator.SettingConfig.SystemConfig.IsTotray)
				{
					//加速时强制退出提示
					if (ViewModelLocator.LocalNode.AccelerateState != AccelerateStatus.NORMAL && AccelerateHeleper.StopTasks.Count == 0)
					{
						// Asked only when the state isn't NORMAL and no stop tasks are pending.
						// Cancel keeps the window open and clears TotrayExit.
						if ((WindowManagementHelper.MessageBox<MessageWin>(Windows.WindowsResources.MessageWin, new MessageWinViewModel { Message = "加速中如果退出可能导致游戏断线", IsCancel = true }) as MessageWinViewModel).Result == MessageBoxResult.Cancel)
						{
							e.Cancel = true;
							TotrayExit = false;
							return;
						}
					}
					//萌卡退出提示
					if (ViewModelLocator.UserLogInfo.UserInfo != null && ViewModelLocator.UserLogInfo.UserInfo.Vip_Switch)
					{
						// Shown to users with Vip_Switch on; Cancel is handled the same way as the
						// warning above.
						if ((WindowManagementHelper.MessageBox<MessageWin>(Windows.WindowsResources.MessageWin, new MessageWinViewModel { Message = "退出前请冻结时间否则计时依然有效。", IsCancel = true }) as MessageWinViewModel).Result == MessageBoxResult.Cancel)
						{
							e.Cancel = true;
							TotrayExit = false;
							return;
						}
					}
					// The tray icon is removed and the window unregistered before other windows
					// are told to clean up through "ProcessCleanup".
					WinClearup();
					WindowManagementHelper.RemoveWin<AccelerMainWin>(this);
					Messenger.Default.Send<Object>(this, "ProcessCleanup");//其他win退出时的处理
				}
				else
				{
					// Hides the window and its taskbar button, and cancels the close so the window
					// object stays alive.
					TotrayHide(false);
					e.Cancel = true;
				}
			}
			catch (Exception ex) { ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name); }
		}
		/// <summary>
		/// 托盘隐藏
		/// </summary>
		public void TotrayHide(bool showtaskbar = true)
		{
			try
			{
				this.Visibility = Visibility.Hidden;
				// Callers using the default keep the taskbar button while the window is hidden.
				this.ShowInTaskbar = showtaskbar;
			}
			catch (Exception ex) { ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name); }
		}
		/// <summary>
		/// 清除图标
		/// </summary>
		void WinClearup()
		{
			try
			{
				// The null check lets WinClearup run more than once.
				if (notifyIcon != null)
				{
					notifyIcon.Visibility = Visibility.Hidden;
					notifyIcon.Dispose();
					notifyIcon = null;
				}
			}
			catch (Exception ex) { ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name); }
		}
		void notifyIcon_Click(object sender, EventArgs e)
		{
			WinShow();
		}
		public void WinShow()
		{
			try
			{
				// Makes the window visible, activates it and restores its taskbar button; this
				// also undoes TotrayHide(false).
				this.Visibility = Visibility.Visible;
				//恢复窗体
				//激活窗体并给予焦点
				Activate();
				this.ShowInTaskbar = true;//如果托盘图标，而此句为true时，则点击图标后任务栏也会还原  
				if (this != null)
					this.Show();
			}
			catch (Exception ex) { ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name); }
		}
		/// <summary>
		/// 托盘图标菜单 -- 强制退出
		/// </summary>
		public void notifyIcon_Exit()
		{
			try
			{
				// Set before Close so that OnClosing takes the real-exit path, with its
				// confirmations, instead of hiding.
				TotrayExit = true; //跳过托盘隐藏方式
				this.Close();
			}
			catch { }
		}
		/// <summary>
		/// 托盘图标菜单 -- 停止加速
		/// </summary>
		void notifyIcon_Stop(object sender, EventArgs e)
		{
			try
			{
				// Passing null means the stop confirmation is always shown.
				GameAccelerStop(null);
			}
			catch (Exception ex) { ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name); }
		}
		/// <summary>
		/// 主窗口加载
		/// </summary>
		void AccelerMainWin_Loaded(object sender, RoutedEventArgs e)
		{
			//加载托盘图标
			notifyIcon = new TaskbarIcon();
			// The tray icon is bound to LocalNode, and its context menu comes from the "IconMenu"
			// resource and opens on right-click.
			notifyIcon.DataContext = ViewModelLocator.LocalNode;
			notifyIcon.ToolTipText = "KK加速器";
			notifyIcon.MenuActivation = PopupActivationMode.RightClick;
			notifyIcon.ContextMenu = (ContextMenu)this.FindResource("IconMenu");
			notifyIcon.Icon = Properties.Resources.kk;
			notifyIcon.Visibility = Visibility.Visible;
			// A left click on the tray icon shows the window again.
			notifyIcon.TrayLeftMouseDown += new RoutedEventHandler(NotifyIcon_TrayLeftMouseDown);
			// Registered under AccelerMain; OnClosing removes it again.
			WindowManagementHelper.AddWin<AccelerMainWin>(this, Windows.WindowsResources.AccelerMain);
			ViewModelLocator.AccelerMain.Init();
			//托盘消息注册
			ComponentDispatcher.ThreadPreprocessMessage += new ThreadMessageEventHandler(ComponentDispatcherThreadPreprocessMessageMethod);
        }
		/// <summary>
		/// 托盘左键
		/// </summary>
		void NotifyIcon_TrayLeftMouseDown(object sender, RoutedEventArgs e)
		{
			WinShow();
		}

		/// <summary>
		/// ThreadPreprocessMessage receives messages posted to the UI thread, which is how KK_Show
		/// from EntryPoint arrives.
		/// </summary>
		private void ComponentDispatcherThreadPreprocessMessageMethod(ref MSG msg, ref bool handled)
		{
			// Only KK_Show is acted on; handled stays false, so the message passes on to other
			// handlers.
			if (msg.message == KK_Show)
			{
				WinShow();
			}
		}
	}
}
