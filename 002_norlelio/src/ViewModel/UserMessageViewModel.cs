/*
 * Keeps the user's in-site message list. A one-shot timer polls the server through paged
 * NetMessage requests and merges new items by ID. MaxID tracks the highest ID seen and is sent as
 * maxid on later fetches. Each logged-in tick sets the unread flag and the title text from the
 * newest notice; only the first logged-in tick may also open a popup window for the newest popup
 * message. Commands open a small context menu or the full message window and send read marks to
 * the server in the background. Status "0" marks an unread item and "1" a read one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using norlelio.UI.Button;
using norlelio.Windows;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Tools;

namespace norlelio.ViewModel
{
    public class UserMessageViewModel : ViewModelBase, IDisposable
    {
        #region Constructor

        /// <summary>
        /// The timer fires once, one second after construction, and each tick starts it again at
        /// its end, so two ticks never overlap. The locator registers this type lazily, so polling
        /// begins only when the instance is first resolved.
        /// </summary>
        public UserMessageViewModel()
        {
            EmailClickCommand = new RelayCommand(EmailClick);
            SimpleEmailClickCommand = new RelayCommand<object>(SimpleEmailClick);
            SimpeMessageSelectChangedCommand = new RelayCommand(SimpeMessageSelectChanged);
            MessageAllMarkCommand = new RelayCommand(MessageAllMark);
            MessageTimer = new Timer(1000)
            {
                AutoReset = false,
            };
            MessageTimer.Elapsed += MessageTimer_Elapsed;
            MessageTimer.Start();
        }

        #endregion

        #region Public Property

        private string _TitleMessageString;

        /// <summary>
        /// Holds the title of the newest notice that is not "personal", or an empty string when
        /// there is none; every logged-in tick rewrites it.
        /// </summary>
        public string TiteleMessageString
        {
            get => _TitleMessageString;
            set => Set(() => TiteleMessageString, ref _TitleMessageString, value);
        }

        private string _PopupMessageString;

        /// <summary>
        /// Abstract of the last popup shown. A tick opens the popup window only when the newest
        /// popup's abstract is non-empty and differs from this value, so the same text is not shown
        /// twice.
        /// </summary>
        public string PopupMessageString
        {
            get => _PopupMessageString;
            set => Set(() => PopupMessageString, ref _PopupMessageString, value);
        }

        private bool _NewMessager;

        /// <summary>
        /// Unread indicator, set on the UI thread from CheckNewMessage on each logged-in tick and
        /// cleared by MessageAllMark.
        /// </summary>
        public bool NewMessager
        {
            get => _NewMessager;
            set => Set(() => NewMessager, ref _NewMessager, value);
        }

        private ObservableCollection<MessageContent> _MessageDataConent = new ObservableCollection<MessageContent>();

        /// <summary>
        /// Writers replace the whole collection through this setter rather than editing it in
        /// place, so bound views are notified of the swap; CheckNewMessage does this from the timer
        /// thread.
        /// </summary>
        public ObservableCollection<MessageContent> MessageDataConent
        {
            get => _MessageDataConent;
            set => Set(() => MessageDataConent, ref _MessageDataConent, value);
        }

        private MessageContent _SimpleMessageSelected;

        public MessageContent SimpleMessageSelected
        {
            get => _SimpleMessageSelected;
            set => Set(() => SimpleMessageSelected, ref _SimpleMessageSelected, value);
        }

        private int _SimpleTabIndex;

        public int SimpleTabIndex
        {
            get => _SimpleTabIndex;
            set => Set(() => SimpleTabIndex, ref _SimpleTabIndex, value);
        }

        private int _Current_Online_Display;

        /// <summary>
        /// Taken from each page GetMessageContents fetches, so the last page read wins.
        /// </summary>
        public int Current_Online_Display
        {
            get => _Current_Online_Display;
            set => Set(() => Current_Online_Display, ref _Current_Online_Display, value);
        }

        public RelayCommand EmailClickCommand { get; set; }

        public RelayCommand<object> SimpleEmailClickCommand { get; set; }

        public RelayCommand SimpeMessageSelectChangedCommand { get; set; }

        public RelayCommand MessageAllMarkCommand { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Highest message ID seen, kept as a string. "0" means nothing has been loaded yet, which
        /// makes CheckNewMessage replace the list instead of merging into it.
        /// </summary>
        private string MaxID { get; set; } = "0";

        private Timer MessageTimer { get; set; }

        //彈框
        private ContextMenu SimpleEmailContextMenu { get; set; }

        #endregion

        #region Methods

        //全部標記為已讀
        private void MessageAllMark()
        {
            try
            {
                // Sent in the background, so the local statuses below become "1" whether or not
                // the server call succeeds.
                MarkMessage("0");
                foreach (var item in MessageDataConent)
                {
                    item.Status = "1";
                }
                // The items were changed in place, so handing in a copy raises the property change
                // and makes bound views rebuild with the new statuses.
                MessageDataConent = new ObservableCollection<MessageContent>(MessageDataConent.ToList());
                NewMessager = false;
            }
            catch (Exception ex)
            {
                ex.ErrorPutting(ex.TargetSite?.Name, GlobalErrorType.Error, true);
            }
        }

        //站內信選擇切換，標記已讀信息
        private void SimpeMessageSelectChanged()
        {
            if (SimpleMessageSelected == null)
            {
                return;
            }
            // The small menu is closed before the full message window opens, so both are not shown
            // at once.
            if (SimpleEmailContextMenu != null)
            {
                SimpleEmailContextMenu.IsOpen = false;
            }
            // Only unread items are sent to the server; the local copy is found by ID and set to
            // "1" at once.
            if (SimpleMessageSelected.Status == "0")
            {
                MarkMessage(SimpleMessageSelected.ID);
                MessageDataConent.First(x => x.ID == SimpleMessageSelected.ID).Status = "1";
            }
            WindowManagementHelper.WinShow<MessageCenterWin>(WindowsResources.MessageWin, WindowsResources.AccelerMain);
        }

        //簡易站內信
        private void SimpleEmailClick(object target)
        {
            // When SingletonPattern reports true for "messageOpen", the click is ignored; the same
            // name is released at the end of the UI callback below.
            if (MutexHelper.SingletonPattern("messageOpen"))
            {
                return;
            }

            // The fetch runs off the UI thread. The continuation ignores its result and marshals
            // onto the dispatcher, because the menu and the bound collection belong to the UI.
            Task.Factory.StartNew(() => CheckNewMessage())
              .ContinueWith(message =>
              {
                  Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                  {
                      try
                      {
                          ViewModelLocator.UserMessager.SimpleMessageSelected = null;
                          SimpleTabIndex = 0;
                          if (MessageDataConent == null)
                          {
                              MessageDataConent = new ObservableCollection<MessageContent>();
                          }

                          // Sorted newest first by parsing CreateTime. A time that does not parse
                          // throws here, lands in the catch and leaves the menu unopened.
                          MessageDataConent = new ObservableCollection<MessageContent>(MessageDataConent
                                ?.OrderByDescending(x => DateTime.Parse(x.CreateTime)));

                          //顯示彈框
                          (target as ImageButton).ContextMenu =
                              (ContextMenu)Application.Current.Resources["UserMessagerContextMenu"];
                          (target as ImageButton).ContextMenu.Placement = PlacementMode.Bottom;
                          (target as ImageButton).ContextMenu.PlacementTarget = target as ImageButton;
                          (target as ImageButton).ContextMenu.IsOpen = true;

                          // Kept so that selection changes and EmailClick can close this menu
                          // later. A target that is not an ImageButton fails before this line and
                          // ends in the catch.
                          SimpleEmailContextMenu = (target as ImageButton).ContextMenu;
                      }
                      catch (Exception ex)
                      {
                          ex.ErrorPutting(ex?.TargetSite?.Name, GlobalErrorType.Error, true);
                      }

                      // Placed after the try/catch, so the name is released on both success and
                      // failure.
                      MutexHelper.UnloadSingletonPattern("messageOpen");
                  }));
              });
        }

        //站內信
        private void EmailClick()
        {
            if (SimpleEmailContextMenu != null)
            {
                SimpleEmailContextMenu.IsOpen = false;
            }

            WindowManagementHelper.WinShow<MessageCenterWin>(WindowsResources.MessageWin, WindowsResources.AccelerMain);
        }

        #region INetConnect

        /// <summary>
        /// Returns at once without a result. A failed server call is only logged, so callers never
        /// learn of it.
        /// </summary>
        public void MarkMessage(string messageid)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var fireMessage = new NetMessageMarkRed(ViewModelLocator.UserLogInfo.UserInfo.Token, messageid);
                    fireMessage.Fire();
                }
                catch (Exception ex)
                {
                    ex.ErrorPutting(ex.TargetSite?.Name, GlobalErrorType.Error, true);
                }
            });
        }

        #endregion

        #endregion Methods

        #region IDisposable

        ~UserMessageViewModel()
        {
            // Disposes the timer even if Dispose was never called; Dispose is not guarded, so an
            // earlier call runs its body a second time here.
            Dispose();
        }

        private void MessageTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // While logged out the interval stays at one second, so the tick repeats every
                // second until login. The first logged-in tick moves it to 600000 ms (60 × 10 ×
                // 1000, ten minutes), which also limits the popup block to that single tick.
                if (ViewModelLocator.UserLogInfo.LoginState == LocalModel.LoginStatus.Login)
                {
                    // CheckNewMessage runs here on the timer thread and may replace
                    // MessageDataConent; only NewMessager is posted to the UI.
                    var isNew = CheckNewMessage();
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        NewMessager = isNew;
                    });
                    // The snapshot is taken after the fetch, so it holds the merged list.
                    var messages = MessageDataConent.ToList();
                    if (MessageTimer.Interval == 1000)
                    {
                        MessageTimer.Interval = 60 * 10 * 1000;
                        // Highest numeric ID first: IDs "98" and "102" put "102" first. An ID that
                        // is not a number throws into the outer catch.
                        var popups = messages
                            .FindAll(x => x.DisplayType == (int)MessageDisplayType.Popup || x.DisplayType == (int)MessageDisplayType.Popup_Tip)
                            ?.OrderByDescending(t => int.Parse(t.ID)).ToList();//彈框
                        if (popups != null && popups.Count > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                try
                                {
                                    if (!string.IsNullOrEmpty(popups[0].Abstract) && PopupMessageString != popups[0].Abstract)
                                    {
                                        PopupMessageString = popups[0].Abstract;//添加信息
                                        WindowManagementHelper.WinShow<MessagePopupWin>(WindowsResources.MessagePopupWin);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ex.ErrorPutting(ex.TargetSite?.Name, GlobalErrorType.Error, true);
                                }

                            });
                        }
                    }

                    // Popup_Tip items count both as popups and as notices; items in the "personal"
                    // category never set the title.
                    var notices = messages
                        .FindAll(x => (x.DisplayType == (int)MessageDisplayType.Message || x.DisplayType == (int)MessageDisplayType.Popup_Tip)
                                      && x.Category != "personal")
                        ?.OrderByDescending(t => int.Parse(t.ID)).ToList();//公告

                    if (notices != null && notices.Count > 0)
                    {
                        TiteleMessageString = notices[0].Title;
                    }
                    else
                    {
                        TiteleMessageString = string.Empty;
                    }
                }
                // AutoReset is false, so polling continues only because of this restart.
                MessageTimer.Start();
            }
            catch (Exception ex)
            {
                ex.ErrorPutting(ex.TargetSite?.Name, GlobalErrorType.Error, true);
                // A failed tick rearms the timer too, so polling goes on.
                MessageTimer.Start();
            }
        }

        public void Dispose()
        {
            // Disposing the timer ends polling; the list is then emptied.
            MessageTimer.Dispose();
            MessageDataConent = new ObservableCollection<MessageContent>();
        }

        #endregion

        #region News

        public bool CheckNewMessage()
        {
            try
            {
                // A snapshot of MaxID taken before the fetch, which moves MaxID, so the return
                // value can tell whether it rose.
                var currentID = MaxID;

                if (MaxID == "0")
                {
                    // First load: page 0, up to 99 per page, DisplayTypes 1–3, and the whole list
                    // is replaced.
                    MessageDataConent = new ObservableCollection<MessageContent>(GetMessageContents(0, 99, 0, true, new[] { 1, 2, 3 }));
                }
                else
                {
                    // Later loads pass the old MaxID as maxid, and the result is merged with the
                    // current list, keeping one item per ID.
                    var news = GetMessageContents(0, 99, 0, true, new[] { 1, 2, 3 }, currentID);
                    if (news.Count > 0)
                    {
                        MessageDataConent = new ObservableCollection<MessageContent>(MessageDataConent
                            .Concat(new ObservableCollection<MessageContent>(news)).Distinct(x => x.ID));
                    }
                }

                // For example, MaxID "120" before a fetch that yields IDs up to "125", with one
                // item still at Status "0", gives true. No newer ID, or nothing unread, gives
                // false.
                return (int.Parse(MaxID) > int.Parse(currentID)) && MessageDataConent.Any(x => x.Status == "0");
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion News

        #region GetMessageContent

        //allnews 1==new  0==new old
        public List<MessageContent> GetMessageContents(int pagindex = 0, int limit = 99, int isnew = 0,
            bool allnews = true, int[] type = null, string maxid = "0")
        {
            try
            {
                List<MessageContent> messageContents = new List<MessageContent>();
                var next = true;
                var currpagindex = pagindex;

                // The pattern match also covers a null UserLogInfo; when not logged in, the empty
                // list at the end is returned.
                if (ViewModelLocator.UserLogInfo is { LoginState: LocalModel.LoginStatus.Login })
                {
                    // Only the Has_Next false branch returns the gathered items and updates MaxID.
                    // Any other way out of this loop reaches the empty list at the end.
                    while (next)
                    {
                        var fireMessage = new NetMessage(ViewModelLocator.UserLogInfo?.UserInfo?.Token, currpagindex, limit, isnew, maxid);
                        fireMessage.Fire();

                        // A failed page ends paging, so the call returns instead of asking for
                        // ever higher pages.
                        if (fireMessage.Code.Value != NetCodeValue.Ok)
                        {
                            break;
                        }

                        fireMessage.MessageContents?.ForEach(x => messageContents.Add(x));
                        Current_Online_Display = fireMessage.Current_Online_Display;

                        if (type != null)
                        {
                            // With a type filter, paging goes on while any gathered item has one
                            // of the given DisplayTypes.
                            next = messageContents.Any(x => type.Any(b => b == x.DisplayType));
                        }

                        if (!allnews && isnew == 1)
                        {
                            // This replaces the type result: when only new items are wanted,
                            // paging stops at the first page that holds an unread item.
                            next = fireMessage.MessageContents.All(x => x.Status != "0");
                        }

                        currpagindex++;

                        // A page with Has_Next false ends paging, whatever next was set to above
                        // (a failed page has already ended it).
                        if (fireMessage.Has_Next == false)
                        {
                            next = false;
                            // IDs are numbers sent as strings, so they are ordered by length and
                            // then as strings: "100" is above "99". MaxID is left unchanged when
                            // nothing was fetched.
                            var max = messageContents?.OrderByDescending(x => x.ID?.Length).ThenByDescending(x => x.ID)?.FirstOrDefault()?.ID;
                            if (!string.IsNullOrWhiteSpace(max))
                            {
                                MaxID = max;
                            }
                            return messageContents;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ErrorPutting(ex.TargetSite?.Name, GlobalErrorType.Error, true);
            }

            // Returned on exceptions, when not logged in, and whenever the loop ends other than
            // through Has_Next false.
            return new List<MessageContent>();
        }

        #endregion GetMessageContent
    }
}
