/*
 * Drives the hall screens: choosing and joining a hall, loading its rooms, members and recent text
 * history, sending hall chat messages, and filtering hall and room lists. A join runs
 * CurrentHallChanged, then JoinHall, then CurrentHallInfoChanged. That last step resets the
 * message list, checks the user's joined IM groups through ViewModelLocator.IMAudio and joins the
 * group if needed, then calls GetHallInfo. GetHallInfo starts the paged member load (GetHallUsers
 * feeding GetHallUserInfo), pages through the rooms and switches the main page to HallRoom.
 * CurrentHallInfo is the shared anchor: SendMsg reads its IM group id, and GetHallUsers compares
 * against it to decide when to restart its member list. Two cached pages in HallPages, switched
 * through CurrentHallDisplayPage, show either the hall list or search results.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using norlelio.BLL.NetService;
using norlelio.LocalModel;
using norlelio.Windows;
using briredor.Extension;
using briredor.Model;
using briredor.NetService;
using briredor.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using TIMSDK;
using TIMSDK.Core.Client;
using TIMSDK.Enum;
using TIMSDK.Model;

namespace norlelio.ViewModel
{
    /// <summary>
    /// Bindable state for the hall views; both cached pages use this instance as their DataContext,
    /// so every collection here is shared between them.
    /// </summary>
    public class HallViewModel : ViewModelBase, IDisposable
    {
        #region Binding Property...

        /// <summary>
        /// HallTabChanged reads this: 1 reloads favorites, 2 reloads history, and any other value
        /// loads nothing.
        /// </summary>
        private int _TabIndex;

        /// <summary>
        /// TAB DEXER.
        /// </summary>
        public int TabIndex
        {
            get { return _TabIndex; }
            set { Set(() => TabIndex, ref _TabIndex, value); }
        }

        /// <summary>
        /// Replaced by a fresh collection each time a hall is entered, so messages from the
        /// previous hall disappear; entries are appended through CurrentMsgAdd on the UI thread.
        /// </summary>
        private ObservableCollection<IMContent> _CurrentMessages = new ObservableCollection<IMContent>();

        public ObservableCollection<IMContent> CurrentMessages
        {
            get { return _CurrentMessages; }
            set { Set(() => CurrentMessages, ref _CurrentMessages, value); }
        }

        private LocalHallFilterType _HallFilterType;

        public LocalHallFilterType HallFilterType
        {
            get { return _HallFilterType; }
            set { Set(() => HallFilterType, ref _HallFilterType, value); }
        }

        /// <summary>
        /// Null means no hall is active. JoinHall sets it. QuitCurrentHall, Dispose and a failed
        /// group join clear it. SendMsg needs it non-null for the group id.
        /// </summary>
        private IMHall _CurrentHallInfo = null;

        public IMHall CurrentHallInfo
        {
            get { return _CurrentHallInfo; }
            set { Set(() => CurrentHallInfo, ref _CurrentHallInfo, value); }
        }

        /// <summary>
        /// Rebuilt by GetHallInfo; after that HallRoomFilter refers to this same instance until
        /// SelectRoom replaces it with a filtered copy.
        /// </summary>
        private ObservableCollection<IMRoom> _HallRooms;

        public ObservableCollection<IMRoom> HallRooms
        {
            get { return _HallRooms; }
            set { Set(() => HallRooms, ref _HallRooms, value); }
        }

        /// <summary>
        /// 主界面大厅专用.
        /// </summary>
        private ObservableCollection<IMHall> _HallsSource = new ObservableCollection<IMHall>();

        public ObservableCollection<IMHall> HallsSource
        {
            get { return _HallsSource; }
            set { Set(() => HallsSource, ref _HallsSource, value); }
        }

        private ObservableCollection<IMRoom> _HistoryRooms = new ObservableCollection<IMRoom>();

        public ObservableCollection<IMRoom> HistoryRooms
        {
            get { return _HistoryRooms; }
            set { Set(() => HistoryRooms, ref _HistoryRooms, value); }
        }

        /// <summary>
        /// Typed as object because it mixes IMHall and IMRoom items from local or server searches.
        /// </summary>
        private ObservableCollection<object> _HallFilter = new ObservableCollection<object>();

        public ObservableCollection<object> HallFilter
        {
            get { return _HallFilter; }
            set { Set(() => HallFilter, ref _HallFilter, value); }
        }

        private ObservableCollection<IMRoom> _HallRoomFilter = new ObservableCollection<IMRoom>();

        public ObservableCollection<IMRoom> HallRoomFilter
        {
            get { return _HallRoomFilter; }
            set { Set(() => HallRoomFilter, ref _HallRoomFilter, value); }
        }

        private ObservableCollection<IMRoom> _FavoritesRooms = new ObservableCollection<IMRoom>();

        public ObservableCollection<IMRoom> FavoritesRooms
        {
            get { return _FavoritesRooms; }
            set { Set(() => FavoritesRooms, ref _FavoritesRooms, value); }
        }

        /// <summary>
        /// Ordered by member role, highest value first; a snapshot of it is handed to FilterMsg
        /// when history messages are replayed.
        /// </summary>
        private ObservableCollection<IMLocalUserInfo> _HallUserInfoSource = new ObservableCollection<IMLocalUserInfo>();

        public ObservableCollection<IMLocalUserInfo> HallUserInfoSource
        {
            get { return _HallUserInfoSource; }
            set { Set(() => HallUserInfoSource, ref _HallUserInfoSource, value); }
        }

        private string _HallSendMsg;

        public string HallSendMsg
        {
            get { return _HallSendMsg; }
            set { Set(() => HallSendMsg, ref _HallSendMsg, value); }
        }

        /// <summary>
        /// Set to true by SendMsg when the input is blank; nothing in this class sets it back.
        /// </summary>
        public bool _ToolTips;

        public bool ToolTips
        {
            get { return _ToolTips; }
            set { Set(() => ToolTips, ref _ToolTips, value); }
        }

        /// <summary>
        /// 当前页面，用来管理不同状态下的显示.
        /// </summary>
        public readonly Dictionary<string, Page> HallPages = new Dictionary<string, Page>();

        /// <summary>
        /// Points at one of the HallPages entries: QueryBoth shows the query page, and SelectHall
        /// returns to the display page.
        /// </summary>
        private Page _CurrentHallDisplayPage;

        public Page CurrentHallDisplayPage
        {
            get { return _CurrentHallDisplayPage; }
            set { Set(() => CurrentHallDisplayPage, ref _CurrentHallDisplayPage, value); }
        }

        private bool _HallInfoHide;

        public bool HallInfoHide
        {
            get { return _HallInfoHide; }
            set { Set(() => HallInfoHide, ref _HallInfoHide, value); }
        }

        #endregion Binding Property...

        #region Command...

        /// <summary>
        /// 大厅正式加入.
        /// </summary>
        public RelayCommand CurrentHallChangedCommand { get; set; }

        /// <summary>
        /// 退出当前大厅.
        /// </summary>
        public RelayCommand QuitCurrentHallCommand { get; set; }

        /// <summary>
        /// 创建直播间.
        /// </summary>
        public RelayCommand CreatRoomCommand { get; set; }

        /// <summary>
        /// 当前房间发送消息.
        /// </summary>
        public RelayCommand SendMsgCommand { get; set; }

        /// <summary>
        /// 当前大厅发送消息.
        /// </summary>
        public RelayCommand<object> KeyDownSendCommand { get; set; }

        /// <summary>
        /// 房间TAB选择变更查询功能.
        /// </summary>
        public RelayCommand HallTabChangedCommand { get; set; }

        /// <summary>
        /// 返回大厅选择.
        /// </summary>
        public RelayCommand BackSelectHallCommand { get; set; }

        #endregion Command...

        /// <summary>
        /// The second RelayCommand argument is keepTargetAlive=false. Page creation is marshalled
        /// to the UI thread because WPF pages must be built there; until that queued action runs,
        /// HallPages may be empty, which is why SelectHall checks for the key first.
        /// </summary>
        public HallViewModel()
        {
            CurrentHallChangedCommand = new RelayCommand(() => CurrentHallChanged(), false);
            QuitCurrentHallCommand = new RelayCommand(() => QuitCurrentHall(), false);
            CreatRoomCommand = new RelayCommand(() => CreateRoom(), false);
            SendMsgCommand = new RelayCommand(() => SendMsg(), false);
            KeyDownSendCommand = new RelayCommand<object>((e) => KeyDownSend(e), false);
            HallTabChangedCommand = new RelayCommand(() => HallTabChanged(), false);
            BackSelectHallCommand = new RelayCommand(() => BackSelectHall(), false);
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The ContainsKey checks keep a repeated call from throwing on a duplicate
                // dictionary key.
                if (!HallPages.ContainsKey("HallDisplayPage"))
                {
                    HallPages.Add("HallDisplayPage", new WinPage.HallDisplayPage() { DataContext = this });
                }
                if (!HallPages.ContainsKey("HallQueryDisplayPage"))
                {
                    HallPages.Add("HallQueryDisplayPage", new WinPage.HallQueryDisplayPage() { DataContext = this });
                }
                CurrentHallDisplayPage = HallPages["HallDisplayPage"];
            });
        }

        public void BackSelectHall()
        {
            // Only switches the main page; the current hall and its data stay as they are.
            ViewModelLocator.IMAudio.MainPageChange(IMPageElem.HallList);
        }

        public void CurrentHallChanged()
        {
            // With no hall selected, the user is sent back to the hall list instead.
            if (CurrentHallInfo != null)
            {
                JoinHall(CurrentHallInfo);
            }
            else
            {
                ViewModelLocator.IMAudio.MainPageChange(IMPageElem.HallList);
            }
        }

        public void HallTabChanged()
        {
            // Both branches make a blocking network call on the calling thread.
            if (TabIndex == 2)
            {
                GetHistoryRooms();
            }
            if (TabIndex == 1)
            {
                GetFavoritesRooms();
            }
        }

        /// <summary>
        /// 加入直播大厅.
        /// </summary>
        public void JoinHall(IMHall hall)
        {
            // A blank Im_Roomid means the hall record lacks its IM group id, so the full hall is
            // fetched first; Fire is synchronous here because its Code is read right after.
            if (string.IsNullOrWhiteSpace(hall.Im_Roomid))
            {
                var result = new NetIMHallInfo(ViewModelLocator.UserLogInfo.UserInfo.Token, hall.ID);
                result.Fire();
                if (result.Code.Value == ApiCode.成功)
                {
                    // The server copy replaces both the argument and CurrentHallInfo, so all later
                    // steps use the group id that was just fetched.
                    hall = CurrentHallInfo = result.HallInfo;
                    CurrentHallInfoChanged(hall);
                }
                else
                {
                    // On failure CurrentHallInfo is left untouched, and a message is shown only if
                    // the server sent one.
                    if (!string.IsNullOrWhiteSpace(result.Message))
                    {
                        ViewModelLocator.IMAudio.ShowMessage(result.Message);
                    }
                    return;
                }
            }
            else
            {
                CurrentHallInfo = hall;
                CurrentHallInfoChanged(hall);
            }
        }

        /// <summary>
        /// 获取大厅信息.
        /// </summary>
        public void GetHallInfo(IMHall hall)
        {
            // Member loading is callback based and runs alongside the room paging below rather
            // than before it.
            GetHallUsers(hall);

            bool hasNext = true;
            int index = 0;
            List<IMRoom> list = new List<IMRoom>();
            // Pages of 1500 rooms are requested from index 0. The index advances only on
            // ApiCode.成功, but hasNext is taken from every response, so a failed page is requested
            // again at the same index while Has_Next stays true.
            while (hasNext)
            {
                var roomresult = new NetIMRooms(ViewModelLocator.UserLogInfo.UserInfo.Token, hall.ID, index, 1500);
                roomresult.Fire();
                hasNext = roomresult.Has_Next;
                if (roomresult.Code.Value == ApiCode.成功)
                {
                    index++;
                    // Within each page the user's own rooms go first and all others follow, with
                    // each group keeping the server's order. Example: a page with owner ids B, A,
                    // C while the user is A yields A, B, C; a second page's own rooms land after
                    // the first page's others.
                    var ownRooms = roomresult.Rooms?.Where(x => x.Uid == ViewModelLocator.IMAudio.IMUserInfo.UID);
                    if (ownRooms != null)
                    {
                        list.AddRange(ownRooms);
                    }
                    var otherRooms = roomresult.Rooms?.Where(x => x.Uid != ViewModelLocator.IMAudio.IMUserInfo.UID);
                    if (otherRooms != null)
                    {
                        list.AddRange(otherRooms);
                    }
                }
            }
            // HallRoomFilter shares this instance, so an unfiltered view and the full list are the
            // same object.
            HallRooms = new ObservableCollection<IMRoom>(list);
            HallRoomFilter = HallRooms;

            // The room page is shown only after every room page has been read.
            ViewModelLocator.IMAudio.MainPageChange(IMPageElem.HallRoom);
        }

        private void CurrentHallInfoChanged(IMHall hall)
        {
            // A new collection rather than Clear, so views bound to the old one stop receiving
            // entries; the hall announcement, if any, becomes the first item.
            CurrentMessages = new ObservableCollection<IMContent>();
            if (!string.IsNullOrWhiteSpace(hall.Announcement))
            {
                CurrentMsgAdd(new IMContent() { MsgType = IMMsgType.Announcement, SenderContent = hall.Announcement });
            }
            HallSendMsg = string.Empty;

            // The joined-group list decides whether an IM join is needed; a non-zero code shows
            // the SDK description and stops, loading neither rooms nor history.
            ViewModelLocator.IMAudio.QueryJoinList((vl) =>
            {
                if (vl.code == 0)
                {
                    bool joined = vl.GroupBaseInfoResult.Any(x => x.kTIMGroupBaseInfoGroupId == hall.Im_Roomid);
                    if (joined)
                    {
                        GetHallInfo(hall);
                    }
                    else
                    {
                        ViewModelLocator.IMAudio.JoinRoom(hall.Im_Roomid, (j) =>
                        {
                            // Codes 0 and 10013 are both treated as joined; any other code clears
                            // the current hall and returns to the hall list.
                            if (j.code == 0 || j.code == 10013)
                            {
                                GetHallInfo(hall);
                            }
                            else
                            {
                                if (!string.IsNullOrWhiteSpace(j.desc))
                                {
                                    ViewModelLocator.IMAudio.ShowMessage(j.desc);
                                }
                                CurrentHallInfo = null;
                                ViewModelLocator.IMAudio.MainPageChange(IMPageElem.HallList);
                            }
                        });
                    }

                    // History is requested right after the join check, without waiting for the
                    // join callback, asking for up to 100 messages.
                    ViewModelLocator.IMAudio.GetMsgList(hall.Im_Roomid, new MsgGetMsgListParam() { kTIMMsgGetMsgListParamCount = 100, kTIMMsgGetMsgListParamIsRamble = true, kTIMMsgGetMsgListParamIsForward = false }, new TIMClient.MsgGetMsgListDelgate((msg) =>
                    {
                        if (msg.code == 0)
                        {
                            int index = 0;
                            // The 11 most recent text messages are picked, newest first, and then
                            // replayed oldest first, so the history is in ascending order.
                            foreach (var item in msg.IMMessage_Array.OrderByDescending(x => x.kTIMMsgServerTime).Where(x => x.kTIMMsgElemArray.Exists(e => e.kTIMElemType == TIMElemType.kTIMElem_Text)).Take(11).Reverse().ToList())
                            {
                                // Reading stops at the first message whose conversation differs
                                // from this hall, so later matching messages in the batch are not
                                // shown.
                                if (item.kTIMMsgConvId != hall.Im_Roomid)
                                {
                                    break;
                                }
                                if (index > 10)
                                {
                                    break;
                                }
                                List<Elem> elems;
                                // TimeSpan.Days truncates, so messages up to just under 48 hours
                                // old pass. A message 47 hours old gives Days 1 and is kept; one
                                // 48 hours old gives 2 and is skipped without raising index.
                                if (DateTime.Now.Subtract(Snippets.ConvertLongToDateTime((long)item.kTIMMsgServerTime)).Days <= 1)
                                {
                                    // Only the text elements are passed on; the final true
                                    // argument is FilterMsg's own flag for history replay.
                                    elems = item.kTIMMsgElemArray.FindAll(x => x.kTIMElemType == TIMElemType.kTIMElem_Text);
                                    if (elems != null && elems.Count > 0)
                                    {
                                        index++;
                                        //获得历史消息.
                                        ViewModelLocator.IMAudio.FilterMsg(elems, item, HallUserInfoSource.ToList(), true);
                                    }
                                }
                            }
                        }
                    }));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(vl.desc))
                    {
                        ViewModelLocator.IMAudio.ShowMessage(vl.desc);
                    }
                }
            });
        }

        /// <summary>
        /// 更新大厅用户.
        /// </summary>
        public void UpDataCurrentUsers()
        {
            // With no current hall this does nothing; otherwise it restarts member paging from
            // page 0.
            if (CurrentHallInfo != null)
            {
                GetHallUsers(CurrentHallInfo);
            }
        }

        /// <summary>
        /// Synchronous; on failure or null Rooms the previous HistoryRooms is kept.
        /// </summary>
        public void GetHistoryRooms()
        {
            var result = new NetIMRoomHistory(ViewModelLocator.UserLogInfo.UserInfo.Token);
            result.Fire();
            if (result.Code.Value == ApiCode.成功 && result.Rooms != null)
            {
                HistoryRooms = new ObservableCollection<IMRoom>(result.Rooms);
            }
        }

        /// <summary>
        /// Same pattern as GetHistoryRooms: on failure or null Rooms the previous FavoritesRooms
        /// stays.
        /// </summary>
        public void GetFavoritesRooms()
        {
            var result = new NetIMRoomFavorites(ViewModelLocator.UserLogInfo.UserInfo.Token);
            result.Fire();
            if (result.Code.Value == ApiCode.成功 && result.Rooms != null)
            {
                FavoritesRooms = new ObservableCollection<IMRoom>(result.Rooms);
            }
        }

        /// <summary>
        /// 查询群人员，用来管理群管理员.
        /// </summary>
        public void GetHallUsers(IMHall hall, int page_index = 0)
        {
            // Pages through members recursively, passing page_index as the SDK's next sequence.
            // Example: the first call with 0 resets CurrentUserList; a reply with NexSeq 200
            // appends and calls again with 200; a reply with NexSeq 0 appends the last page and
            // hands the whole list to GetHallUserInfo.
            ViewModelLocator.IMAudio.GetGroupMemberInfoList(new GroupGetMemberInfoListParam() { kTIMGroupGetMemberInfoListParamGroupId = hall.Im_Roomid, kTIMGroupGetMemberInfoListParamNextSeq = (ulong)page_index }, (g) =>
            {
                if (g.code == 0)
                {
                    List<GroupMemberInfo> list = g.GroupGetMemberInfoListResult.kTIMGroupGetMemberInfoListResultInfoArray;
                    // The list is also restarted when the paged hall is not the current one, so
                    // members of two halls are not merged.
                    if (hall?.ID != CurrentHallInfo?.ID || page_index == 0)
                    {
                        // A new list is assigned rather than cleared, so a list already handed to
                        // GetHallUserInfo is not emptied under it.
                        CurrentUserList = new List<GroupMemberInfo>();
                    }
                    CurrentUserList.AddRange(list);
                    if (g.GroupGetMemberInfoListResult.kTIMGroupGetMemberInfoListResultNexSeq != 0)
                    {
                        GetHallUsers(hall, (int)g.GroupGetMemberInfoListResult.kTIMGroupGetMemberInfoListResultNexSeq);
                    }
                    else
                    {
                        GetHallUserInfo(CurrentUserList);
                    }
                }
            });
        }

        private void KeyDownSend(object e)
        {
            // The parameter is expected to be a KeyEventArgs; only Return triggers a send.
            if ((e as KeyEventArgs).Key == Key.Return)
            {
                SendMsg();
            }
        }

        /// <summary>
        /// 发送消息.
        /// </summary>
        private void SendMsg()
        {
            // Blank input sends nothing and only raises ToolTips.
            if (string.IsNullOrWhiteSpace(HallSendMsg))
            {
                ToolTips = true;
                return;
            }

            // LocalMsgFilter classifies the text. Type none builds a text message and echoes it
            // locally before the server answers. share_room delegates to CurrentRoom.ShareRoom and
            // returns without a group send. Any other type leaves msg as the empty TMessage
            // created above and still reaches SendIMMsg.
            var filter = ViewModelLocator.IMAudio.LocalMsgFilter(HallSendMsg);
            TMessage msg = new TMessage();
            switch (filter.MsgType)
            {
                case LocalCustomElemType.none:
                    msg = new TMessage()
                    {
                        kTIMMsgElemArray = new List<Elem>()
                        {
                            new TextElem()
                            {
                                kTIMElemType = TIMElemType.kTIMElem_Text,
                                kTIMTextElemContent = HallSendMsg
                            }
                        }
                    };
                    // 本地消息进名单.
                    CurrentMsgAdd(new IMContent()
                    {
                        MsgType = IMMsgType.Text,
                        SenderContent = HallSendMsg,
                        SenderID = ViewModelLocator.IMAudio.LocalUserInfo?.User_ID,
                        SenderName = ViewModelLocator.IMAudio.LocalUserInfo?.User_Nick,
                        UserIcon = ViewModelLocator.IMAudio.LocalUserInfo?.Icon
                    });
                    HallSendMsg = string.Empty;
                    break;

                case LocalCustomElemType.share_room:
                    ViewModelLocator.CurrentRoom.ShareRoom(filter.FilterData as IMRoom, true);
                    HallSendMsg = string.Empty;
                    return;
            }
            //发送消息.
            ViewModelLocator.IMAudio.SendIMMsg(CurrentHallInfo.Im_Roomid, TIMConvType.kTIMConv_Group, msg, (m) =>
             {
                 if (m.code != 0)
                 {
                     CurrentMsgAdd(new IMContent() { MsgType = IMMsgType.GroupSystem, SenderContent = "消息发送超时。" });
                 }
             });
        }

        /// <summary>
        /// 添加消息到当前房间消息集合.
        /// </summary>
        public void CurrentMsgAdd(IMContent mContent)
        {
            // Marshalled to the UI thread because SDK callbacks add messages too. A time line is
            // inserted before a message when the last entry is over 5 minutes old. Example: last
            // at 10:00, now 10:06 gives 6 > 5, so a GroupSystem line "10:06:00" comes first.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (CurrentMessages.Count > 0)
                {
                    DateTime dtime = DateTime.Now;
                    var minutes = dtime.Subtract(CurrentMessages.Last().MsgTimeStamp).TotalMinutes;
                    if (minutes > 5)
                    {
                        CurrentMessages.Add(new IMContent() { MsgType = IMMsgType.GroupSystem, SenderContent = dtime.ToString("HH:mm:ss") });
                    }
                }
                CurrentMessages.Add(mContent);
            });
        }

        /// <summary>
        /// Accumulates members across GetHallUsers pages; it is shared state between the recursive
        /// calls for one hall.
        /// </summary>
        private List<GroupMemberInfo> CurrentUserList = new List<GroupMemberInfo>();

        /// <summary>
        /// 用来获取IM用户信息.
        /// </summary>
        public void GetHallUserInfo(List<GroupMemberInfo> members)
        {
            // Profiles are matched back to their member record by identifier, and the projection
            // is sorted by member role, highest value first. The query is lazy and runs when the
            // ObservableCollection is built.
            ViewModelLocator.IMAudio.ProfileGetUserProfileList(members?.Select(x => x.kTIMGroupMemberInfoIdentifier).ToList(), (u) =>
            {
                if (u.code == 0)
                {
                    var users = u.UserProfiles.Select((user) => new IMLocalUserInfo()
                    {
                        Icon = user.kTIMUserProfileFaceUrl,
                        User_ID = user.kTIMUserProfileIdentifier,
                        User_Nick = user.kTIMUserProfileNickName,
                        IM_Data = user,
                        IM_GroupInfo = members.Find(gu => gu.kTIMGroupMemberInfoIdentifier == user.kTIMUserProfileIdentifier)
                    });
                    users = users.OrderByDescending(g => g.IM_GroupInfo.kTIMGroupMemberInfoMemberRole);
                    HallUserInfoSource = new ObservableCollection<IMLocalUserInfo>(users);
                }
            });
        }

        /// <summary>
        /// 退出当前大厅，清除数据.
        /// </summary>
        public void QuitCurrentHall()
        {
            // Only the current hall is cleared; rooms, members and messages keep their last
            // values.
            CurrentHallInfo = null;
        }

        /// <summary>
        /// 创建直播房间.
        /// </summary>
        public void CreateRoom()
        {
            // Opens the room creation window with AccelerMain passed as the second resource.
            WindowManagementHelper.WinShow<IMRoomCreateWin>(WindowsResources.IMRoomCreateWin, WindowsResources.AccelerMain);
        }

        /// <summary>
        /// Matches titles case-insensitively through ContainsEx over halls, favorites and history,
        /// in that order, and Distinct then drops repeats by the items' Equals.
        /// </summary>
        private List<object> QueryLocalHall(string key)
        {
            List<object> newlist = new List<object>();
            //查询收藏.
            ObservableCollection<object> favorites = new ObservableCollection<object>(FavoritesRooms?.ToList().FindAll(x => x.Title.ContainsEx(key, StringComparison.OrdinalIgnoreCase)));
            //查询历史.
            ObservableCollection<object> history = new ObservableCollection<object>(HistoryRooms?.ToList().FindAll(x => x.Title.ContainsEx(key, StringComparison.OrdinalIgnoreCase)));
            //查询用户列表.
            ObservableCollection<object> halls = new ObservableCollection<object>(HallsSource?.ToList().FindAll(x => x.Title.ContainsEx(key, StringComparison.OrdinalIgnoreCase)));

            newlist.AddRange(halls);
            newlist.AddRange(favorites);
            newlist.AddRange(history);

            return newlist.Distinct().ToList();
        }

        public void QueryBoth(string keyword)
        {
            // The request runs on a background task. On ApiCode.成功, halls then rooms are combined,
            // and the UI update and switch to the query page are marshalled back to the UI thread.
            Task.Factory.StartNew(() =>
            {
                var result = new NetQueryBoth(ViewModelLocator.UserLogInfo.UserInfo.Token, keyword);
                result.Fire();
                return result;
            }).ContinueWith((rest) =>
            {
                if (rest.Result.Code.Value == ApiCode.成功)
                {
                    List<object> querylist = new List<object>();
                    querylist.AddRange(rest.Result.Halls);
                    querylist.AddRange(rest.Result.Rooms);
                    querylist = querylist.Distinct().ToList();
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        HallFilter = new ObservableCollection<object>(querylist);
                        CurrentHallDisplayPage = HallPages["HallQueryDisplayPage"];
                    });
                }
            });
        }

        public void SelectHall(string key)
        {
            // Returns early if the constructor's UI-thread page setup has not run yet.
            if (!HallPages.Keys.Any(x => x == "HallDisplayPage")) { return; }
            if (CurrentHallDisplayPage != HallPages["HallDisplayPage"])
            {
                CurrentHallDisplayPage = HallPages["HallDisplayPage"];
            }
            // A blank key with an empty HallFilter restores every hall; in every other case, a
            // blank key included, the list is rebuilt through QueryLocalHall.
            if (string.IsNullOrWhiteSpace(key) && HallFilter?.Any() == false)
            {
                HallFilter = new ObservableCollection<object>(HallsSource);
                return;
            }
            HallFilter = new ObservableCollection<object>(QueryLocalHall(key));
        }

        public void SelectRoom(string key)
        {
            // A blank key with an empty filter restores the shared HallRooms instance; otherwise
            // titles are matched case-insensitively.
            if (string.IsNullOrWhiteSpace(key) && HallRoomFilter?.Any() == false)
            {
                HallRoomFilter = HallRooms;
                return;
            }
            HallRoomFilter = new ObservableCollection<IMRoom>(HallRooms?.ToList().FindAll(x => x.Title.ContainsEx(key, StringComparison.OrdinalIgnoreCase)));
        }

        public void Dispose()
        {
            // Only the current hall is cleared; commands and cached pages remain.
            CurrentHallInfo = null;
        }
    }
}
