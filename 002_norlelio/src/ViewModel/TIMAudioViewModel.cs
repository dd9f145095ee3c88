/*
 * Voice-room view model. Its constructor starts the IM SDK, builds the hall and room pages, and
 * switches which of them is the main page. Incoming group messages and group tips are routed to
 * the hall view model or the room view model, depending on which conversation they belong to.
 * InitIMInfo runs on a background task: it gets IM credentials from the backend, logs in, loads
 * the local user's profile into LocalUserInfo, then pages through all halls. Join, quit and kick
 * requests first send a custom enter, exit or kick message whose JSON payload receivers decode in
 * FilterMsg to update member lists. Dispose logs out and then shuts down both SDKs.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using briredor.BLL.NetService;
using briredor.Model;
using briredor.NetService;
using briredor.Tools;
using norlelio.WinPage;
using norlelio.Windows;
using norlelio.IM;
using norlelio.LocalModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using TIMSDK;
using TIMSDK.Core.Client;
using TIMSDK.Model;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace norlelio.ViewModel
{
    /// <summary>
    /// 语音房间类
    /// </summary>
    public class TIMAudioViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// IM credentials (IM_ID, IM_Token) from NetIMUserInfo. InitIMInfo fetches them only while
        /// this is null, and ClearUserInfo resets it.
        /// </summary>
        public IMUserInfo IMUserInfo { get; set; }

        /// <summary>
        /// Local user's profile, built from the profile lookup after a successful login. It stays
        /// null until then. JoinRoom and QuitRoom skip the enter and exit messages while it is
        /// null, because GroupEnterTips and GroupExitTips read User_ID from it directly.
        /// </summary>
        public IMLocalUserInfo LocalUserInfo { get; set; }

        /// <summary>
        /// Result of InitTIM. It is false when IMInit did not succeed or anything in InitTIM threw.
        /// </summary>
        public bool IMEnabled { get; set; }

        /// <summary>
        /// Used both as an integer (Int32.Parse for IMInit) and as a string
        /// (TRTCManger.GetInstance). If the value does not parse as an int, the exception is caught
        /// in InitTIM, which then returns false.
        /// </summary>
        private string _AppId = "0000000000";

        /// <summary>
        /// Page cache keyed by name, filled on the UI thread in the constructor. MainPageChange and
        /// MainBackgroundChanged index it directly, so they need those four keys to exist or the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<string, Page> VoicePages = new Dictionary<string, Page>();

        /// <summary>
        /// Assigned only when IMInit succeeds, so it stays null after a failed init.
        /// </summary>
        public TRTCManger tRTCManger { get; set; }

        #region ViewModelProperty

        /// <summary>
        /// Secondary page. MainPageChange sets it to HallInfoPage the first time it runs and never
        /// replaces it after that.
        /// </summary>
        private Page _InfoPage;

        public Page InfoPage
        {
            get { return _InfoPage; }
            set { Set(() => InfoPage, ref _InfoPage, value); }
        }

        private Page _MainPage;

        public Page MainPage
        {
            get { return _MainPage; }
            set
            {
                // The page is stored and change notification raised first. Only then is the
                // background recomputed for it.
                Set(() => MainPage, ref _MainPage, value);
                MainBackgroundChanged(value);
            }
        }

        private ImageSource _MainBackground;
        /// <summary>
        /// 背景图片
        /// </summary>

        public ImageSource MainBackground
        {
            get { return _MainBackground; }
            set { Set(() => MainBackground, ref _MainBackground, value); }
        }

        private bool _TIMLogin;

        /// <summary>
        /// TIM是否已经登录
        /// </summary>
        public bool TIMLogin
        {
            get { return _TIMLogin; }
            set { Set(() => TIMLogin, ref _TIMLogin, value); }
        }

        #endregion

        #region Method

        /// <summary>
        /// Chooses the background for the page being shown. The hall-room page takes the current
        /// hall's background. The room page takes the background of the hall the current room
        /// belongs to. The hall list clears the background. Any other page, such as HallInfoPage,
        /// leaves the previous background in place.
        /// </summary>
        public void MainBackgroundChanged(Page page)
        {
            if (page == VoicePages["HallRoomPage"])
            {
                MainBackground = ViewModelLocator.CurrentHall?.CurrentHallInfo?.BackgroundSource as ImageSource;
            }
            if (page == VoicePages["RoomPage"])
            {
                // The room carries only Hall_Id, so its hall is looked up in the loaded
                // HallsSource. If GetHalls has not filled the list yet, or no hall matches, the
                // background becomes null.
                var hall = ViewModelLocator.CurrentHall?.HallsSource.FirstOrDefault(x => x.ID == ViewModelLocator.CurrentRoom?.CurrentIMRoom?.Hall_Id);
                MainBackground = hall?.BackgroundSource as ImageSource;
            }
            if (page == VoicePages["HallListPage"])
            {
                MainBackground = null;
            }
        }

        public TIMAudioViewModel()
        {
            // Adds the tim and trtc folders under the working directory to this process's Path.
            // Windows searches Path for DLLs, so the SDK native libraries in those folders can be
            // found. This must happen before InitTIM loads them, which is why it comes first in
            // the constructor.
            var path = Environment.GetEnvironmentVariable("Path");

            Environment.SetEnvironmentVariable("Path", path + @"\;" + Directory.GetCurrentDirectory() + @"\tim\;" + Directory.GetCurrentDirectory() + @"\trtc\");

            LogHepler.WriteLog("current_path" + Environment.GetEnvironmentVariable("Path"), "log\\im.log", LogLevel.Debug, 1024 * 1024 * 5, true, "nk", true, true);
            // Runs synchronously on the constructing thread, so the SDK is initialized (or has
            // failed) before any page exists.
            IMEnabled = InitTIM();

            // The pages are WPF controls, so they are created on the UI thread. Each is bound to
            // the hall or room view model from ViewModelLocator. The ContainsKey guards keep a
            // repeated run from adding a key twice.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (!VoicePages.ContainsKey("HallListPage"))
                {
                    VoicePages.Add("HallListPage", new HallListPage { DataContext = ViewModelLocator.CurrentHall });//大厅列表
                }
                if (!VoicePages.ContainsKey("HallInfoPage"))
                {
                    VoicePages.Add("HallInfoPage", new HallInfoPage { DataContext = ViewModelLocator.CurrentHall });//大厅界面
                }
                if (!VoicePages.ContainsKey("HallRoomPage"))
                {
                    VoicePages.Add("HallRoomPage", new HallRoomPage { DataContext = ViewModelLocator.CurrentHall });
                }
                if (!VoicePages.ContainsKey("RoomPage"))
                {
                    VoicePages.Add("RoomPage", new IMRoomPage { DataContext = ViewModelLocator.CurrentRoom });//房间界面
                }

                // Called inside the same UI callback, so all four pages exist before the first
                // switch.
                MainPageChange(IMPageElem.HallList);
            });
        }

        /// <summary>
        /// 切换主页面
        /// </summary>
        /// <param name="iMPage"></param>
        public void MainPageChange(IMPageElem iMPage)
        {
            // Marshalled to the UI thread because it changes bound properties.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (InfoPage == null)
                {
                    InfoPage = VoicePages["HallInfoPage"];
                }

                // Entering the room page hides the hall info panel and the room thumbnail. Both
                // other pages show them again. An IMPageElem value not listed here only triggers
                // the InfoPage initialization.
                switch (iMPage)
                {
                    case IMPageElem.HallList: MainPage = VoicePages["HallListPage"]; ViewModelLocator.CurrentHall.HallInfoHide = false; ViewModelLocator.CurrentRoom.CurrentRoomThumbnailVisibility = true; break;

                    case IMPageElem.HallRoom: MainPage = VoicePages["HallRoomPage"]; ViewModelLocator.CurrentHall.HallInfoHide = false; ViewModelLocator.CurrentRoom.CurrentRoomThumbnailVisibility = true; break;

                    case IMPageElem.Room: MainPage = VoicePages["RoomPage"]; ViewModelLocator.CurrentHall.HallInfoHide = true; ViewModelLocator.CurrentRoom.CurrentRoomThumbnailVisibility = false; break;
                }
            });
        }

        //初始化Im
        private bool InitTIM()
        {
            try
            {
                var path = ConfigHelper.GetConfigPath();
                // The SDK configuration file folder is an "im" subfolder of the application config
                // path. The log path is passed as the literal "/log".
                var result = TIMClient.IMInit(Int32.Parse(_AppId), new SdKConfig()
                {
                    kTIMSdkConfigLogFilePath = "/log",
                    kTIMSdkConfigConfigFilePath = path + @"\im\"
                });
                LogHepler.WriteLog("im_sdk_version" + TIMClient.IMGetSDKVersion(), "log\\im.log", LogLevel.Debug, 1024 * 1024 * 5, true, "nk", true, true);

                // Callbacks are hooked up and the TRTC manager created only after a successful
                // init. A failed init leaves no handlers attached and tRTCManger null.
                if (result == TIMResult.TIM_SUCC)
                {
                    //消息回调
                    TIMGlobal.RegisterTIMCallBack();
                    TIMGlobal.TIMLogHandler += TIMGlobal_TIMLogHandler;
                    TIMGlobal.TIMNetworkStatusListenerChangedHandler += TIMGlobal_TIMNetworkStatusListenerChangedHandler;
                    TIMGlobal.TIMAddRecvNewMsgChangedHandler += TIMGlobal_TIMAddRecvNewMsgChangedHandler;
                    TIMGlobal.TIMGroupTipsEventHandler += TIMGlobal_TIMGroupTipsEventHandler;

                    // Obtained through GetInstance. Its SDK version is logged right after, so the
                    // TRTC cloud object exists once init has succeeded.
                    tRTCManger = TRTCManger.GetInstance(_AppId);

                    LogHepler.WriteLog("trtc_sdk_version" + tRTCManger.mTRTCCloud.getSDKVersion(), "log\\im.log", LogLevel.Debug, 1024 * 1024 * 5, true, "nk", true, true);

                    return true;
                }
                else
                {
                    LogHepler.WriteLog(String.Format("tim init failed{0}", result), "log\\im.log", LogLevel.Debug, 1024 * 1024 * 5, true, "nk", true, true);
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any exception during init is reported and turned into IMEnabled = false instead
                // of escaping the constructor.
                ErrorHelper.ErrorPutting(ex, "iminit");
                return false;
            }
        }

        /// <summary>
        ///入房
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TIMGlobal_TIMGroupTipsEventHandler(object sender, TIMSDK.API.Core.Command.TIMGroupTipsEventArgs e)
        {
            // A tip is matched against both the current hall's IM group and the current room's IM
            // group. If both ids are equal, the tip is rendered in each.
            var msg = e.Group_Tip;
            if (msg.kTIMGroupTipsElemGroupId == ViewModelLocator.CurrentHall?.CurrentHallInfo?.Im_Roomid)
            {
                // No message object exists for a tip, so the sender lookup in FilterMsg runs with
                // a null id. The tip text itself comes from the element's operator info.
                FilterMsg(new List<Elem>() { msg }, null, ViewModelLocator.CurrentHall.HallUserInfoSource?.ToList());
            }

            if (msg.kTIMGroupTipsElemGroupId == ViewModelLocator.CurrentRoom?.CurrentIMRoom?.IM_RoomId)
            {
                FilterMsg(new List<Elem>() { msg }, null, ViewModelLocator.CurrentRoom.CurrentRoomUserInfos?.ToList(), false);
            }

        }

        /// <summary>
        /// Receives batches of new messages. Messages from conversations other than the current
        /// hall or current room are ignored and not reported as read.
        /// </summary>
        private void TIMGlobal_TIMAddRecvNewMsgChangedHandler(object sender, TIMSDK.API.Core.Command.TIMAddRecvNewMsgArgs e)
        {

            foreach (var msg in e.MsgArray)
            {
                if (msg.kTIMMsgConvId == ViewModelLocator.CurrentHall?.CurrentHallInfo?.Im_Roomid)
                {
                    FilterMsg(msg.kTIMMsgElemArray, msg, ViewModelLocator.CurrentHall.HallUserInfoSource?.ToList());

                    // Marks the message read only after it has been added to the hall message
                    // list. The room branch below does the same.
                    TIMClient.IMMsgReportReaded(msg.kTIMMsgConvId, msg.kTIMMsgConvType, msg);
                }

                if (msg.kTIMMsgConvId == ViewModelLocator.CurrentRoom?.CurrentIMRoom?.IM_RoomId)
                {
                    FilterMsg(msg.kTIMMsgElemArray, msg, ViewModelLocator.CurrentRoom.CurrentRoomUserInfos?.ToList(), false);

                    TIMClient.IMMsgReportReaded(msg.kTIMMsgConvId, msg.kTIMMsgConvType, msg);
                }
            }
        }

        /// <summary>
        /// Converts SDK elements into IMContent items for the hall list (ishall true) or the room
        /// list (false). It dispatches on element type, and types other than text, group tips and
        /// custom elements are dropped. Custom elements carry a LocalCustomElem JSON whose ElemData
        /// is itself JSON. For share_room that inner JSON is an IMRoom; for enter, exit and kick it
        /// is an IMLocalUserInfo. Enter, exit and kick notices are built on the UI thread because
        /// they touch bound collections.
        /// </summary>
        public void FilterMsg(List<Elem> elems, TMessage message, List<IMLocalUserInfo> user_infos, bool ishall = true)
        {
            foreach (var item in elems)
            {
                // The sender is looked up once per element. A miss can trigger a member-list
                // refresh in CheckUsersInfo.
                var sender = CheckUsersInfo(user_infos, message?.kTIMMsgSender, ishall);

                switch (item.kTIMElemType)
                {
                    case TIMSDK.Enum.TIMElemType.TIM_TEXT_ELEM:
                        {
                            var t_item = item as TextElem;

                            var send_msg = new IMContent()
                            {
                                MsgType = IMMsgType.Text,
                                SenderContent = t_item.kTIMTextElemContent,
                                SenderID = message?.kTIMMsgSender,
                                SenderName = string.IsNullOrWhiteSpace(sender?.User_Nick) ? message.kTIMMsgSender : sender?.User_Nick,
                                UserIcon = sender?.Icon
                            };
                            CurrentMsgAdd(send_msg, ishall);
                        }

                        break;

                    case TIMSDK.Enum.TIMElemType.TIM_GROUP_TIPS_ELEM:
                        {
                            var t_item = item as GroupTipsElem;

                            var send_msg = new IMContent()
                            {
                                MsgType = IMMsgType.GroupSystem,
                                SenderContent = t_item.kTIMGroupTipsElemOpUserInfo?.kTIMUserProfileNickName + " " + EnumHelper.GetDescription(t_item.kTIMGroupTipsElemTipType),
                            };
                            CurrentMsgAdd(send_msg, ishall);
                        }

                        break;

                    case TIMSDK.Enum.TIMElemType.TIM_CUSTOM_ELEM:
                        {
                            var c_item = item as CustomElem;

                            // Outer envelope produced by GroupEnterTips, GroupExitTips or
                            // GroupKickTips: ElemType selects the case and ElemData holds the
                            // nested JSON.
                            var custon_data = JsonConvert.DeserializeObject<LocalCustomElem>(c_item.kTIMCustomElemData);

                            if (custon_data.ElemType == LocalCustomElemType.share_room)
                            {
                                var send_msg = new IMContent()
                                {
                                    MsgType = IMMsgType.ShareRoom,
                                    DataContext = JsonConvert.DeserializeObject<IMRoom>(custon_data.ElemData),
                                    SenderID = message?.kTIMMsgSender,
                                    SenderName = string.IsNullOrWhiteSpace(sender?.User_Nick) ? message.kTIMMsgSender : sender?.User_Nick,
                                    UserIcon = sender?.Icon
                                };

                                CurrentMsgAdd(send_msg, ishall);
                            }


                            // The ElemType checks are separate ifs, but a single value can match
                            // only one of them.
                            if (custon_data.ElemType == LocalCustomElemType.enter_room)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    var user_info = JsonConvert.DeserializeObject<IMLocalUserInfo>(custon_data.ElemData);
                                    var send_msg = new IMContent()
                                    {
                                        MsgType = IMMsgType.GroupSystem,
                                        SenderContent = user_info.User_Nick + "加入房间",
                                        SenderID = message?.kTIMMsgSender,
                                        SenderName = user_info.User_Nick,
                                        UserIcon = sender?.Icon
                                    };

                                    CurrentMsgAdd(send_msg, ishall);
                                });

                            }

                            if (custon_data.ElemType == LocalCustomElemType.exit_room)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    var user = JsonConvert.DeserializeObject<IMLocalUserInfo>(custon_data.ElemData);
                                    var send_msg = new IMContent()
                                    {
                                        MsgType = IMMsgType.GroupSystem,
                                        SenderContent = user.User_Nick + "退出房间",
                                        SenderID = message?.kTIMMsgSender,
                                        SenderName = user.User_Nick,
                                        UserIcon = sender?.Icon
                                    };
                                    this.CurrentMsgAdd(send_msg, ishall);
                                    // Only in a room, and only when the exit was sent by someone
                                    // else, is the sender removed from the room member list. Here
                                    // the user is identified by the message sender, not by the
                                    // payload.
                                    if (LocalUserInfo?.User_ID != message?.kTIMMsgSender && !ishall)
                                    {
                                        var remove_user = ViewModelLocator.CurrentRoom?.CurrentRoomUserInfos?.FirstOrDefault(x => x.User_ID == message?.kTIMMsgSender);
                                        ViewModelLocator.CurrentRoom?.CurrentRoomUserInfos?.Remove(remove_user);
                                    }
                                });

                            }

                            // The payload is the kicked user's profile, as serialized by
                            // GroupKickTips. It is decoded before switching to the UI thread.
                            if (custon_data.ElemType == LocalCustomElemType.kick_out)
                            {
                                var user_info = JsonConvert.DeserializeObject<IMLocalUserInfo>(custon_data.ElemData);
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // If the local user was kicked, they leave the hall or room
                                    // and get a dialog. Otherwise the kicked user is removed from
                                    // the matching member list and a notice is posted.
                                    if (user_info.User_ID == LocalUserInfo?.User_ID)
                                    {
                                        if (ishall)
                                        {
                                            ViewModelLocator.CurrentHall.QuitCurrentHall();
                                        }
                                        else
                                        {
                                            ViewModelLocator.CurrentRoom.QuitCurrentRoom();
                                        }

                                        this.ShowMessage("您已经被管理员从该房间移除");
                                    }
                                    else
                                    {
                                        if (!ishall)
                                        {
                                            var remove_user = ViewModelLocator.CurrentRoom?.CurrentRoomUserInfos?.FirstOrDefault(x => x.User_ID == user_info.User_ID);
                                            ViewModelLocator.CurrentRoom?.CurrentRoomUserInfos.Remove(remove_user);
                                        }
                                        else
                                        {
                                            var remove_user = ViewModelLocator.CurrentHall?.HallUserInfoSource?.FirstOrDefault(x => x.User_ID == user_info.User_ID);
                                            ViewModelLocator.CurrentHall?.HallUserInfoSource.Remove(remove_user);
                                        }


                                        var send_msg = new IMContent()
                                        {
                                            MsgType = IMMsgType.GroupSystem,
                                            SenderContent = user_info.User_Nick + "被移除该房间",
                                            SenderID = message?.kTIMMsgSender,
                                            SenderName = user_info.User_Nick,
                                            UserIcon = sender?.Icon
                                        };
                                        CurrentMsgAdd(send_msg, ishall);
                                    }
                                });


                            }
                        }



                        break;
                }
            }
        }

        /// <summary>
        /// Sends the item to the hall's message list or the room's message list, depending on the
        /// flag.
        /// </summary>
        private void CurrentMsgAdd(IMContent msg, bool ishall)
        {
            if (ishall)
            {
                ViewModelLocator.CurrentHall.CurrentMsgAdd(msg);
            }
            else
            {
                ViewModelLocator.CurrentRoom.CurrentMsgAdd(msg);
            }
        }

        /// <summary>
        /// Looks the id up in the snapshot list first. On a miss, or when the list is null, it
        /// refreshes the hall members (GetHallUserInfo with an empty list) or the room members
        /// (GetRoomUsers) and searches the live collection. For example, an id absent from the
        /// snapshot triggers one refresh and then a FirstOrDefault on HallUserInfoSource, which
        /// yields null if the id is still absent.
        /// </summary>
        public IMLocalUserInfo CheckUsersInfo(List<IMLocalUserInfo> user_infos, string id, bool ishall)
        {
            var sender = user_infos?.Find(x => x.User_ID == id);
            if (sender == null)
            {
                if (ishall)
                {
                    ViewModelLocator.CurrentHall.GetHallUserInfo(new List<GroupMemberInfo>());
                    return ViewModelLocator.CurrentHall.HallUserInfoSource.FirstOrDefault(x => x.User_ID == id);
                }
                else
                {
                    ViewModelLocator.CurrentRoom.GetRoomUsers();
                    return ViewModelLocator.CurrentRoom?.CurrentRoomUserInfos?.FirstOrDefault(x => x.User_ID == id);
                }


            }
            return sender;
        }

        private void TIMGlobal_TIMNetworkStatusListenerChangedHandler(object sender, TIMSDK.API.Core.Command.TIMNetworkStatusListenerArgs e)
        {
        }

        private void TIMGlobal_TIMLogHandler(object sender, TIMSDK.API.Core.Command.TIMLogArgs e)
        {
            // Sends SDK log lines to the same rolling IM log as the rest of this class.
            LogHepler.WriteLog(string.Format("im_loglevel:{0},msg:{1}", e.LogLevel, e.Log), "log\\im.log", LogLevel.Debug, 1024 * 1024 * 5, true, "nk", true, true);
        }

        /// <summary>
        /// Returns this at once so the call can be chained. All work runs on a background task
        /// started with Task.Factory.StartNew.
        /// </summary>
        public TIMAudioViewModel InitIMInfo()
        {
            Task.Factory.StartNew(() =>
            {
                if (IMUserInfo == null)
                {
                    // IMLogin blocks on a backend request. If it fails, it schedules another
                    // InitIMInfo itself.
                    IMLogin();
                }

                // Still null means the credential request failed. This task stops, and the retry
                // started inside IMLogin takes over.
                if (IMUserInfo == null)
                {
                    return;
                }

                TIMClient.IMLogin(IMUserInfo.IM_ID, IMUserInfo.IM_Token, (result) =>
                {
                    // Code 0 is success. The login flag is set, then the user's own profile is
                    // fetched by IM_ID to fill LocalUserInfo.
                    if (result.code == 0)
                    {
                        TIMLogin = true;
                        ProfileGetUserProfileList(new List<string>() { IMUserInfo.IM_ID }, (u) =>
                        {
                            var user_prore = u.UserProfiles?.FirstOrDefault();
                            if (user_prore != null)
                            {
                                LocalUserInfo = new IMLocalUserInfo
                                {

                                    Icon = user_prore.kTIMUserProfileFaceUrl,
                                    User_ID = user_prore.kTIMUserProfileIdentifier,
                                    User_Nick = user_prore.kTIMUserProfileNickName
                                };
                            }
                            else
                            {
                                LogHepler.WriteLog("get im userinfo is null:" + u.desc, "log\\im.log", LogLevel.Warn, 1024 * 1024 * 5, true, "nk", true, true);
                            }
                        });

                    }
                    else
                    {
                        LogHepler.WriteLog(String.Format("tim login error: {0} desc: {1}", result.code, result.desc), "log\\im.log", LogLevel.Error, 1024 * 1024 * 5, true, "nk", true, true);
                        // On a failed login the callback thread waits 3 seconds, then starts a
                        // fresh InitIMInfo task. IMUserInfo is already set, so that retry goes
                        // straight to login.
                        Thread.Sleep(3000);
                        InitIMInfo();
                    }
                });

                // Not tied to the login result: hall paging starts once IMLogin has been issued.
                GetHalls();
                // Favorites and history are loaded on the UI thread after the hall list has been
                // replaced.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    ViewModelLocator.CurrentHall.GetFavoritesRooms();
                    ViewModelLocator.CurrentHall.GetHistoryRooms();
                });
            });

            return this;
        }

        /// <summary>
        /// Collects every hall page by page and then replaces HallsSource in one assignment. The
        /// offset goes up by one only after an Ok response, so a failed response repeats the same
        /// request. The loop runs until the response reports no next page. A response with null
        /// Halls adds nothing but still advances the offset.
        /// </summary>
        public void GetHalls()
        {
            bool has_next = true;
            var halls = new List<IMHall>();
            int offset = 0;

            while (has_next)
            {
                var net_halls = new NetIMHalls(ViewModelLocator.UserLogInfo.UserInfo.Token, "", offset, 1500);
                net_halls.Fire();
                has_next = net_halls.Has_Next;
                if (net_halls.Code.Value == NetCodeValue.Ok)
                {
                    if (net_halls.Halls != null)
                    {
                        halls.AddRange(net_halls.Halls);
                    }
                    offset++;

                }
            }

            // A new collection is assigned, not the old one modified, so bindings see a single
            // replacement.
            ViewModelLocator.CurrentHall.HallsSource = new ObservableCollection<IMHall>(halls);

            // Selection is made only after the full list is in place.
            ViewModelLocator.CurrentHall.SelectHall("");

        }

        /// <summary>
        /// 查询加入的房间
        /// </summary>
        /// <param name="queryjoin"></param>
        public void QueryJoinList(TIMClient.GroupGetJoinedGroupListDelegate queryjoin)
        {
            // Same SDK call as GetJoinGroup.
            TIMClient.IMGroupGetJoinedGroupList(queryjoin);
        }

        /// <summary>
        /// 进入房间
        /// </summary>
        /// <param name="room_id"></param>
        /// <param name="groupJoin"></param>
        public void JoinRoom(string room_id, TIMClient.GroupJoinDelgate groupJoin)
        {
            // The enter message carries the user's profile, so it is sent only once the profile
            // has come in; the join goes ahead either way.
            if (LocalUserInfo != null)
                GroupEnterTips(room_id);
            // The enter message is issued before the join request and its send result is not
            // awaited.
            TIMClient.IMGroupJoin(room_id, "", groupJoin);
        }

        /// <summary>
        /// 获取房间消息
        /// </summary>
        /// <param name="conv_id"></param>
        /// <param name="msgListParam"></param>
        /// <param name="getMsgListDelgate"></param>
        public void GetMsgList(string conv_id, MsgGetMsgListParam msgListParam, TIMClient.MsgGetMsgListDelgate getMsgListDelgate)
        {
            // Always queries a group conversation.
            TIMClient.IMMsgGetMsgList(conv_id, TIMConvType.TIM_GROUP, msgListParam, getMsgListDelgate);
        }

        /// <summary>
        /// 退出房间
        /// </summary>
        /// <param name="room_id"></param>
        /// <param name="groupQuti"></param>
        public void QuitRoom(string room_id, TIMClient.GroupQuitDelegate groupQuti)
        {
            // Without the profile there is no exit message (as with the enter message), only the quit.
            if (LocalUserInfo == null)
            {
                TIMClient.IMGroupQuit(room_id, groupQuti);
                return;
            }
            // The quit request is issued from the exit message's send callback, so the exit notice
            // goes out while the user is still a member. The callback ignores the send result, so
            // the quit follows either way.
            GroupExitTips(room_id, (exit) =>
            {
                TIMClient.IMGroupQuit(room_id, groupQuti);
            });
        }

        /// <summary>
        /// 获取加入房间的成员
        /// </summary>
        /// <param name="group_users"></param>
        public void GetJoinGroup(TIMClient.GroupGetJoinedGroupListDelegate group_users)
        {
            TIMClient.IMGroupGetJoinedGroupList(group_users);
        }

        /// <summary>
        /// 获取群成员列表
        /// </summary>
        /// <param name="param"></param>
        /// <param name="handler"></param>
        public void GetGroupMemberInfoList(GroupGetMemberInfoListParam param, TIMClient.GroupGetMemberInfoListResultDelegate handler)
        {
            TIMClient.IMGroupGetMemberInfoList(param, handler);
        }

        /// <summary>
        /// 获取成员信息
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="handler"></param>
        public void ProfileGetUserProfileList(List<string> user_id, TIMClient.UserProfileHandleDelegate handler)
        {
            // Wraps the id list in the SDK request parameter. The handler receives the resulting
            // profiles.
            TIMClient.IMProfileGetUserProfileList(new GetProfileListParam()
            {
                kTIMFriendShipGetProfileListParamIdentifierArray = user_id
            }, handler);
        }

        /// <summary>
        /// 踢出房间
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="group_id"></param>
        /// <param name="handler"></param>
        public void GroupDeleteMember(List<string> user_id, string group_id, bool ishall, TIMClient.GroupDeleteMemberDelegate handler)
        {
            // Only the first id is used to find the profile carried in the kick message. First
            // throws InvalidOperationException when that user is not in the hall or room member
            // list.
            var users = new IMLocalUserInfo();
            if (ishall)
            {
                users = ViewModelLocator.CurrentHall.HallUserInfoSource.First(x => x.User_ID == user_id.First());
            }
            else
            {
                users = ViewModelLocator.CurrentRoom.CurrentRoomUserInfos.First(x => x.User_ID == user_id.First());
            }


            // The deletion runs from the kick message's send callback, so receivers get the kick
            // notice before the member is removed. The deletion passes the whole id list.
            GroupKickTips(group_id, users, (kick) =>
            {
                TIMClient.IMGroupDeleteMember(new GroupDeleteMemberParam()
                {
                    kTIMGroupDeleteMemberParamGroupId = group_id,
                    kTIMGroupDeleteMemberParamIdentifierArray = user_id,
                    kTIMGroupDeleteMemberParamUserData = "reason",
                }, handler);
            });
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="conv_id"></param>
        /// <param name="iMConvType"></param>
        /// <param name="msg"></param>
        /// <param name="handler"></param>
        public void SendIMMsg(string conv_id, TIMConvType iMConvType, TMessage msg, TIMClient.MsgSendNewMsgDelgate handler = null)
        {
            // Thin wrapper with no extra defaults except the optional handler.
            TIMClient.IMMsgSendNewMsg(conv_id, iMConvType, msg, handler);
        }

        /// <summary>
        /// 发送进入房间消息
        /// </summary>
        /// <param name="conv_id"></param>
        /// <param name="handler"></param>
        public void GroupEnterTips(string conv_id, TIMClient.MsgSendNewMsgDelgate handler = null)
        {
            // Requires LocalUserInfo to be non-null. The element data is the local profile
            // serialized to JSON inside a LocalCustomElem envelope that is serialized again, which
            // matches the two-step decoding in FilterMsg. The random field is taken from the
            // current timestamp.
            TIMClient.IMMsgSendNewMsg(conv_id, TIMConvType.TIM_GROUP, new TMessage()
            {
                kTIMMsgConvId = conv_id,
                kTIMMsgSender = LocalUserInfo.User_ID,
                kTIMMsgRand = Snippets.Timestamp(),
                kTIMMsgIsRead = true,
                kTIMMsgElemArray = new List<Elem>() { new TIMSDK.Model.CustomElem() {
                    kTIMElemType=TIMSDK.Enum.TIMElemType.TIM_CUSTOM_ELEM,
                    kTIMCustomElemData=JsonConvert.SerializeObject(new LocalCustomElem(){ElemType=LocalCustomElemType.enter_room ,ElemData=JsonConvert.SerializeObject(this.LocalUserInfo)}),
                    kTIMCustomElemDesc="enter_room"
                }},

            }, handler);
        }

        /// <summary>
        /// 发送退出房间消息
        /// </summary>
        /// <param name="conv_id"></param>
        /// <param name="handler"></param>
        public void GroupExitTips(string conv_id, TIMClient.MsgSendNewMsgDelgate handler = null)
        {
            // Same envelope as the enter message, with exit_room as the type. It also requires
            // LocalUserInfo.
            TIMClient.IMMsgSendNewMsg(conv_id, TIMConvType.TIM_GROUP, new TMessage()
            {
                kTIMMsgConvId = conv_id,
                kTIMMsgSender = LocalUserInfo.User_ID,
                kTIMMsgRand = Snippets.Timestamp(),
                kTIMMsgIsRead = true,
                kTIMMsgElemArray = new List<Elem>() { new TIMSDK.Model.CustomElem() {
                    kTIMElemType=TIMSDK.Enum.TIMElemType.TIM_CUSTOM_ELEM,
                    kTIMCustomElemData=JsonConvert.SerializeObject(new LocalCustomElem(){ElemType=LocalCustomElemType.exit_room,ElemData=JsonConvert.SerializeObject(this.LocalUserInfo)}),
                    kTIMCustomElemDesc="exit_room"
                }}
            }, handler);
        }

        /// <summary>
        /// 踢出房间消息
        /// </summary>
        /// <param name="conv_id"></param>
        /// <param name="user"></param>
        /// <param name="handler"></param>
        public void GroupKickTips(string conv_id, IMLocalUserInfo user, TIMClient.MsgSendNewMsgDelgate handler = null)
        {
            // The payload is the kicked user's profile, not the sender's. Receivers compare its
            // User_ID with their own to decide whether they were removed.
            TIMClient.IMMsgSendNewMsg(conv_id, TIMConvType.TIM_GROUP, new TIMSDK.Model.TMessage()
            {
                kTIMMsgConvId = conv_id,
                kTIMMsgSender = LocalUserInfo?.User_ID,
                kTIMMsgRand = Snippets.Timestamp(),
                kTIMMsgIsRead = true,
                kTIMMsgElemArray = new List<TIMSDK.Model.Elem>() { new TIMSDK.Model.CustomElem() {
                    kTIMElemType=TIMSDK.Enum.TIMElemType.TIM_CUSTOM_ELEM,
                    kTIMCustomElemData=JsonConvert.SerializeObject(new LocalCustomElem(){ElemType=LocalCustomElemType.kick_out,ElemData=JsonConvert.SerializeObject(user)}),
                    kTIMCustomElemDesc="kick_out"
                }},

            }, handler);
        }

        /// <summary>
        /// Fetches IM credentials with the app login token. On failure it waits 3 seconds and
        /// starts InitIMInfo again, which calls back into this method on a new task.
        /// </summary>
        public void IMLogin()
        {
            var netimuser_info = new NetIMUserInfo(ViewModelLocator.UserLogInfo.UserInfo.Token);
            netimuser_info.Fire();

            if (netimuser_info.Code.Value == NetCodeValue.Ok)
            {
                IMUserInfo = netimuser_info.MUserInfo;
            }
            else
            {
                Thread.Sleep(3000);
                InitIMInfo();
            }
        }

        /// <summary>
        /// Detects the share marker "[share_room]" in a text message. It takes the text between
        /// "ID:" (matched case-insensitively) and the first marker, then loads that room from the
        /// backend. For example, "id:42[share_room]" yields id "42". A message with no marker, no
        /// id, or a failed request returns the none type.
        /// </summary>
        public LocalCustomFilter LocalMsgFilter(string msg)
        {
            var regex = new Regex(@"\[share_room]");
            if (regex.IsMatch(msg))
            {
                Regex reg = new Regex("(?<=ID:).*?(?=\\[share_room])", RegexOptions.IgnoreCase);
                var match = reg.Match(msg);
                if (match.Success)
                {
                    var id = match.Value;
                    var netimroom = new NetIMRoomInfo(ViewModelLocator.UserLogInfo.UserInfo.Token, id);
                    netimroom.Fire();
                    if (netimroom.Code.Value == NetCodeValue.Ok)
                    {
                        return new LocalCustomFilter() { MsgType = LocalCustomElemType.share_room, FilterData = netimroom.IMRommInfo };
                    }

                }
            }

            return new LocalCustomFilter() { MsgType = LocalCustomElemType.none };
        }

        public void ShowMessage(string msg)
        {
            // Opens a modal message window on the UI thread, with the cancel button disabled.
            DispatcherHelper.CheckBeginInvokeOnUI(() => WindowManagementHelper.WinShow<MessageWin>(WindowsResources.MessageWin, WindowsResources.AccelerMain, true, new MessageWinViewModel { Message = msg, IsCancel = false }));
        }


        /// <summary>
        /// Disposes the room view model before the hall view model, then clears the stored
        /// credentials and profile, then logs out of IM.
        /// </summary>
        public void TIMULogout()
        {
            ViewModelLocator.CurrentRoom.Dispose();
            ViewModelLocator.CurrentHall.Dispose();
            ClearUserInfo();
            TIMClient.IMLogout();

        }

        private void ClearUserInfo()
        {
            IMUserInfo = null;
            LocalUserInfo = null;
        }

        /// <summary>
        /// After logging out, uninitializes the IM SDK and then releases the TRTC manager.
        /// </summary>
        public void Dispose()
        {
            TIMULogout();
            ClearUserInfo();
            TIMClient.IMUninit();
            tRTCManger.Dispose();
        }
        #endregion
    }
}
