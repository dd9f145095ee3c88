/*
 * Drives the voice chat room screen by binding room state, the member list, chat messages and the
 * mic and speaker toggles to the view, and routing its commands to the shared IMAudio service
 * reached through ViewModelLocator. Entering a room fetches room info on a background task and may
 * ask for a password. It then joins the IM group, enters the audio room through tRTCManger, and
 * loads the member list page by page before fetching profiles. Quitting leaves the group, switches
 * the main page, clears room state and exits the audio room; DevEnd turns true again only when
 * that exit callback fires, and EnterIntoRoom polls it before joining a different room. Chat lines
 * are appended on the UI thread through CurrentMsgAdd, which inserts a time marker when more than
 * five minutes have passed since the last message.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using norlelio.LocalModel;
using norlelio.Windows;
using briredor.BLL.NetService;
using briredor.Model;
using briredor.NetService;
using briredor.Tools;
using ManageLiteAV;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TIMSDK;
using TIMSDK.Core.Client;
using TIMSDK.Enum;
using TIMSDK.Model;

namespace norlelio.ViewModel
{
    /// <summary>
    /// Disposal only leaves the active room, if there is one, through QuitCurrentRoom.
    /// </summary>
    public class IMRoomViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// EnterIntoRoom replaces this with a fresh collection on each room entry; items are
        /// appended through CurrentMsgAdd, which posts to the UI dispatcher.
        /// </summary>
        private ObservableCollection<IMContent> _CurrentMessages = new ObservableCollection<IMContent>();
        public ObservableCollection<IMContent> CurrentMessages
        {
            get { return _CurrentMessages; }
            set { Set(() => CurrentMessages, ref _CurrentMessages, value); }
        }
        private IMRoom _CurrentIMRoom;

        public IMRoom CurrentIMRoom
        {
            get { return _CurrentIMRoom; }
            set
            {
                // The change notification is raised first; a non-null room then also starts
                // loading its hall background.
                Set(() => CurrentIMRoom, ref _CurrentIMRoom, value);
                if (value != null)
                {

                    // The NetIMHallInfo request runs on a worker with the user token and the
                    // room's Hall_Id, and only the result is marshalled back to the UI thread. A
                    // missing HallInfo, or a BackgroundSource that is not an ImageSource, yields a
                    // null background. Setting null, as QuitCurrentRoom does, skips the fetch and
                    // leaves the previous background untouched.
                    Task.Factory.StartNew(() =>
                    {
                        NetIMHallInfo netIMHallInfo = new NetIMHallInfo(ViewModelLocator.UserLogInfo.UserInfo.Token, value.Hall_Id);
                        netIMHallInfo.Fire();
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            CurrentRoomBackground = netIMHallInfo?.HallInfo?.BackgroundSource as ImageSource;
                        });
                    });
                }
            }
        }

        /// <summary>
        /// GetRoomUserInfo replaces this collection as a whole. QuitCurrentRoom sets it to null, so
        /// readers here use null-conditional access.
        /// </summary>
        private ObservableCollection<IMLocalUserInfo> _CurrentRoomUserInfos = new ObservableCollection<IMLocalUserInfo>();

        public ObservableCollection<IMLocalUserInfo> CurrentRoomUserInfos
        {
            get { return _CurrentRoomUserInfos; }
            set { Set(() => CurrentRoomUserInfos, ref _CurrentRoomUserInfos, value); }
        }

        private bool _CurrentRoomThumbnailVisibility;

        public bool CurrentRoomThumbnailVisibility
        {
            get { return _CurrentRoomThumbnailVisibility; }
            set { Set(() => CurrentRoomThumbnailVisibility, ref _CurrentRoomThumbnailVisibility, value); }
        }
        /// <summary>
        /// True while remote audio is playing. It is set on a successful join, flipped by
        /// LocalSoundChanged and cleared on quit.
        /// </summary>
        private bool _CurrentSound;

        public bool CurrentSound
        {
            get { return _CurrentSound; }
            set { Set(() => CurrentSound, ref _CurrentSound, value); }
        }
        /// <summary>
        /// Tracks the user's mic toggle, not the device state. In press-key mode the device stays
        /// muted while this flag is still true.
        /// </summary>
        private bool _CurrentMike;

        public bool CurrentMike
        {
            get { return _CurrentMike; }
            set { Set(() => CurrentMike, ref _CurrentMike, value); }
        }

        private string _RoomSendMsg;

        public string RoomSendMsg
        {
            get { return _RoomSendMsg; }
            set { Set(() => RoomSendMsg, ref _RoomSendMsg, value); }
        }

        /// <summary>
        /// Set from IMAudio.LocalUserInfo on join; its User_ID is used to find the user's own row
        /// in CurrentRoomUserInfos.
        /// </summary>
        private IMLocalUserInfo _CurrentUserInfo;

        public IMLocalUserInfo CurrentUserInfo
        {
            get { return _CurrentUserInfo; }
            set { Set(() => CurrentUserInfo, ref _CurrentUserInfo, value); }
        }

        public bool _ToolTips;

        /// <summary>
        /// Raised by SendMsg when the input is blank.
        /// </summary>
        public bool ToolTips
        {
            get { return _ToolTips; }
            set { Set(() => ToolTips, ref _ToolTips, value); }
        }

        private bool _SpeakSetting;

        /// <summary>
        /// Flipped by SpeckSetOpen and forced to false by QuitCurrentRoom.
        /// </summary>
        public bool SpeakSetting
        {
            get { return _SpeakSetting; }
            set { Set(() => SpeakSetting, ref _SpeakSetting, value); }
        }

        /// <summary>
        /// Starts as true and is reset to true by every join callback. When false, turning the mic
        /// on in LocalMickChanged does not unmute the device.
        /// </summary>
        private bool _FreedomSpeak = true;

        public bool FreedomSpeak
        {
            get { return _FreedomSpeak; }
            set { Set(() => FreedomSpeak, ref _FreedomSpeak, value); }
        }

        private ImageSource _CurrentRoomBackground;

        public ImageSource CurrentRoomBackground
        {
            get { return _CurrentRoomBackground; }
            set { Set(() => CurrentRoomBackground, ref _CurrentRoomBackground, value); }
        }

        public RelayCommand QuitCurrentRoomCommand { get; set; }

        public RelayCommand SendMsgCommand { get; set; }

        public RelayCommand ShareRoomCommand { get; set; }

        public RelayCommand ShareRoomStrCommand { get; set; }

        public RelayCommand<object> KeyDownSendCommand { get; set; }

        public RelayCommand AccelerGameCommand { get; set; }

        public RelayCommand LocalMickChangedCommand { get; set; }

        public RelayCommand LocalSoundChangedCommand { get; set; }

        public RelayCommand SettingIMRoomCommand { get; set; }

        public RelayCommand FavIMRoomCommand { get; set; }

        public RelayCommand BackCurrentRoomCommand { get; set; }
        /// <summary>
        /// 键盘说话
        /// </summary>
        public RelayCommand<object> PressKeySpeakCheckedCommand { get; set; }
        /// <summary>
        /// 自由说话
        /// </summary>
        public RelayCommand<object> FreedomSpeakCheckedCommand { get; set; }

        public RelayCommand SpeckSetOpenCommand { get; set; }
        /// <summary>
        /// 语音设备设置
        /// </summary>
        public RelayCommand AudioDeviceSetCommand { get; set; }

        public RelayCommand ShowHallInfoCommand { get; set; }

        public RelayCommand JumpHallCommand { get; set; }

        /// <summary>
        /// Each command is bound to a handler without a CanExecute predicate, so the commands are
        /// enabled regardless of state.
        /// </summary>
        public IMRoomViewModel()
        {
            QuitCurrentRoomCommand = new RelayCommand(QuitCurrentRoom);
            SendMsgCommand = new RelayCommand(SendMsg);
            ShareRoomCommand = new RelayCommand(InnerShareRoom);
            ShareRoomStrCommand = new RelayCommand(ShareRoomStr);
            KeyDownSendCommand = new RelayCommand<object>(KeyDownSend);
            AccelerGameCommand = new RelayCommand(AccelerGame);
            LocalMickChangedCommand = new RelayCommand(LocalMickChanged);
            LocalSoundChangedCommand = new RelayCommand(LocalSoundChanged);
            SettingIMRoomCommand = new RelayCommand(SettingIMRoom);
            FavIMRoomCommand = new RelayCommand(FavCurrentRoom);
            BackCurrentRoomCommand = new RelayCommand(BackCurrentRoom);
            PressKeySpeakCheckedCommand = new RelayCommand<object>(PressKeySpeakChecked);
            FreedomSpeakCheckedCommand = new RelayCommand<object>(FreedomSpeakChecked);
            SpeckSetOpenCommand = new RelayCommand(SpeckSetOpen);
            AudioDeviceSetCommand = new RelayCommand(AudioDeviceSet);
            ShowHallInfoCommand = new RelayCommand(ShowHallInfo);
            JumpHallCommand = new RelayCommand(JumpHall);
        }

        private void JumpHall()
        {
            // First throws if no hall in HallsSource has the current room's Hall_Id, and
            // CurrentIMRoom must be non-null.
            ViewModelLocator.CurrentHall.JoinHall(ViewModelLocator.CurrentHall.HallsSource.First((x) => x.ID == CurrentIMRoom.Hall_Id));
        }



        private void AudioDeviceSet()
        {
            // Opens the audio device window over the main window with a newly initialised
            // DeviceInfoViewModel as its data.
            WindowManagementHelper.WinShow<AudioDeviceWin>(WindowsResources.AudioDeviceWin, WindowsResources.AccelerMain, true, new DeviceInfoViewModel().Init());
        }

        private void ShowHallInfo()
        {
            // Shows or hides the hall info panel by inverting a flag on the hall view model.
            ViewModelLocator.CurrentHall.HallInfoHide = !ViewModelLocator.CurrentHall.HallInfoHide;
        }


        private void SpeckSetOpen()
        {
            SpeakSetting = !SpeakSetting;
        }

        private void PressKeySpeakChecked(object e)
        {
            // Switching to press-key mode mutes the device only while the mic toggle is on;
            // CurrentMike itself is left unchanged.
            if(CurrentMike)
            ViewModelLocator.IMAudio.tRTCManger.MuteLocalAudio(true);
            FreedomSpeak = false;
        }
        /// <summary>
        /// 自由说话被选中
        /// </summary>
        /// <param name="e"></param>
        private void FreedomSpeakChecked(object e)
        {
            // Unmutes only while the mic toggle is on, so choosing free talk with the mic off
            // keeps the device muted.
            if (CurrentMike)
            ViewModelLocator.IMAudio.tRTCManger.MuteLocalAudio(false);
            FreedomSpeak = true;
        }

        private void BackCurrentRoom()
        {
            // With no active room there is no room page to return to, so nothing happens.
            if (CurrentIMRoom != null)
                ViewModelLocator.IMAudio.MainPageChange(IMPageElem.Room);
        }
        /// <summary>
        /// 退出房间
        /// </summary>
        public void QuitCurrentRoom()
        {
            SpeakSetting = false;
            // Requires CurrentIMRoom to be non-null. The group quit is not awaited: its callback
            // only logs nonzero codes to log\im.log, and all local state below is cleared whatever
            // the result.
            ViewModelLocator.IMAudio.QuitRoom(CurrentIMRoom.IM_RoomId, new TIMClient.GroupQuitDelegate(q =>
            {
                if (q.code != 0)
                    LogHepler.WriteLog($"room exit code：{q.code} desc:{q.desc}", "log\\im.log");
            }));
            // Returns to the open hall's room page when a hall is loaded, and to the hall list
            // otherwise.
            if (ViewModelLocator.CurrentHall.CurrentHallInfo != null)
            {
                ViewModelLocator.IMAudio.MainPageChange(IMPageElem.HallRoom);
            }
            else
            {
                ViewModelLocator.IMAudio.MainPageChange(IMPageElem.HallList);
            }
            // A null room skips the background fetch in the setter. EnterIntoRoom's wait loop also
            // watches this field.
            CurrentIMRoom = null;
            CurrentRoomUserInfos = null;
            CurrentMike = false;
            CurrentSound = false;
            // DevEnd stays false until the ExitRoom callback in EndDevices runs.
            EndDevices();
        }

        /// <summary>
        /// 判断用户当前房间号 进入/切换房间
        /// </summary>
        /// <param name="room"></param>
        public void EnterIntoRoom(IMRoom room)
        {
            // Choosing the room the user is already in, while the hall room page is showing, just
            // goes back to the room page without rejoining.
            if (room.ID == CurrentIMRoom?.ID && ViewModelLocator.IMAudio.MainPage == ViewModelLocator.IMAudio.VoicePages["HallRoomPage"])
            {
                ViewModelLocator.IMAudio.MainPageChange(IMPageElem.Room);
                return;
            }

            // The same room chosen from any other page only adds a system notice to the chat.
            if (room.ID == CurrentIMRoom?.ID)
            {
                CurrentMsgAdd(new IMContent { MsgType = IMMsgType.GroupSystem, SenderContent = "您已经再此房间中了" });
                return;
            }
            // When switching from room A to room B, QuitCurrentRoom runs on this worker thread. It
            // clears CurrentIMRoom at once, but DevEnd was set false on joining A, so the loop
            // sleeps in 500 ms steps until the ExitRoom callback sets it. The wait has no timeout.
            Task.Factory.StartNew(new Action(() =>
            {
                if (CurrentIMRoom != null)
                {
                    QuitCurrentRoom();
                    while (CurrentIMRoom != null || !DevEnd)
                    {
                        Thread.Sleep(500);
                    }
                }

            })).ContinueWith(task =>
            {
                // The chat and input are reset before the room info request, so they are emptied
                // even when the request fails.
                CurrentMessages = new ObservableCollection<IMContent>();
                RoomSendMsg = string.Empty;
                // The lookup uses the room's Display_Id, while the join below uses the IM_RoomId
                // returned in the response.
                NetIMRoomInfo roominfo = new NetIMRoomInfo(ViewModelLocator.UserLogInfo.UserInfo.Token, room.Display_Id);
                roominfo.Fire();
                if (roominfo.Code.Value == NetCodeValue.Ok)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        // A password is asked for only when the user does not own the room (Uid
                        // differs from their own UID) and Join_Pass is not blank. The stored
                        // password goes to the dialog's view model, and a Cancel result returns
                        // before joining.
                        if (roominfo.IMRommInfo.Uid != ViewModelLocator.IMAudio.IMUserInfo.UID && !string.IsNullOrWhiteSpace(roominfo.IMRommInfo.Join_Pass))
                        {
                            if ((WindowManagementHelper.MessageBox<PasswordAuthentification>(
                                WindowsResources.IMRoomPassWordWin, new PasswordAuthentificationViewModel() { Message = "加入该房间需要权限.", IsCancel = true, PasswordStr = roominfo.IMRommInfo.Join_Pass }) as PasswordAuthentificationViewModel).Result
                                == MessageBoxResult.Cancel)
                            {
                                return;
                            }
                        }
                        ViewModelLocator.IMAudio.JoinRoom(roominfo.IMRommInfo.IM_RoomId, new TIMClient.GroupJoinDelgate((o) =>
                        {
                            // Free talk mode is restored on every join result, successful or not.
                            FreedomSpeak = true;
                            // Both code 0 and code 10013 are treated as a successful join.
                            if (o.code == 0 || o.code == 10013)
                            {
                                CurrentMike = true;
                                CurrentSound = true;
                                ViewModelLocator.IMAudio.MainPageChange(IMPageElem.Room);
                                // Order matters: StartDevices parses CurrentIMRoom.ID and
                                // GetRoomUsers reads CurrentIMRoom.IM_RoomId, so the room must be
                                // assigned first. DevEnd is set false so a later switch waits for
                                // the audio exit.
                                CurrentIMRoom = roominfo.IMRommInfo;
                                CurrentUserInfo = ViewModelLocator.IMAudio.LocalUserInfo;
                                ViewModelLocator.IMAudio.tRTCManger.OnUserVoiceVolume += TRTCManger_OnUserVoiceVolume;
                                StartDevices();
                                DevEnd = false;
                                GetRoomUsers();
                            }
                            else if (!string.IsNullOrWhiteSpace(o.desc))
                            {
                                // Any other code shows the server description, if there is one.
                                ViewModelLocator.IMAudio.ShowMessage(o.desc);
                            }

                        }));
                    });
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(roominfo.Message))
                    {
                        // A failed room info request only shows its message; no join is attempted.
                        ViewModelLocator.IMAudio.ShowMessage(roominfo.Message);
                    }
                }
            });
        }
        /// <summary>
        /// Copies each reported volume onto the matching member row. An entry with a blank userId
        /// is taken as the local user and matched through CurrentUserInfo; other entries are
        /// matched by User_ID. Exceptions are logged through ErrorHelper and not passed back to the
        /// caller.
        /// </summary>
        private void TRTCManger_OnUserVoiceVolume(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume)
        {
            try
            {
                foreach (var user in userVolumes)
                {
                    if (string.IsNullOrWhiteSpace(user.userId))
                    {
                        IMLocalUserInfo selfUserInfo = CurrentRoomUserInfos?.FirstOrDefault((x) => x.User_ID == CurrentUserInfo?.User_ID);
                        if (selfUserInfo != null)
                        {
                            selfUserInfo.SpeakVolume = user.volume;
                        }
                    }
                    else
                    {
                        IMLocalUserInfo localUserInfo = CurrentRoomUserInfos?.FirstOrDefault((x) => x.User_ID == user.userId);
                        if (localUserInfo != null && !string.IsNullOrWhiteSpace(localUserInfo.User_ID))
                        {
                            localUserInfo.SpeakVolume = user.volume;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHelper.ErrorPutting(e, "OnUserVoiceVolume");
            }
        }

        /// <summary>
        /// Turning the mic on unmutes the device only in free talk mode. In press-key mode
        /// CurrentMike becomes true but the device stays muted. The new state is then mirrored onto
        /// the user's own row in the member list.
        /// </summary>
        private void LocalMickChanged()
        {
            if (CurrentMike)
            {
                ViewModelLocator.IMAudio.tRTCManger.MuteLocalAudio(true);
                CurrentMike = false;
            }
            else
            {
                if (FreedomSpeak)
                {
                    ViewModelLocator.IMAudio.tRTCManger.MuteLocalAudio(false);
                }
                CurrentMike = true;
            }
            IMLocalUserInfo selfUserInfo = CurrentRoomUserInfos?.FirstOrDefault((x) => x.User_ID == CurrentUserInfo?.User_ID);
            if (selfUserInfo != null)
            {
                selfUserInfo.CurrentMick = CurrentMike;
            }
        }

        /// <summary>
        /// Mutes or unmutes all remote audio together with the flag, then mirrors the flag onto the
        /// user's own member row.
        /// </summary>
        private void LocalSoundChanged()
        {
            if (CurrentSound)
            {
                ViewModelLocator.IMAudio.tRTCManger.MuteAllRemoteAudio(true);
                CurrentSound = false;
            }
            else
            {
                ViewModelLocator.IMAudio.tRTCManger.MuteAllRemoteAudio(false);
                CurrentSound = true;
            }
            IMLocalUserInfo selfUserInfo = CurrentRoomUserInfos?.FirstOrDefault((x) => x.User_ID == CurrentUserInfo?.User_ID);
            if (selfUserInfo != null)
            {
                selfUserInfo.CurrentSound = CurrentSound;
            }
        }

        private void StartDevices()
        {
            // uint.Parse throws unless the room ID is a plain non-negative integer that fits in
            // uint; for example, "12345" enters audio room 12345. A non-negative status adds an
            // "audio on" notice to the chat. A negative one adds a failure notice and writes the
            // code to log\im.log.
            ViewModelLocator.IMAudio.tRTCManger.EnterRoom(uint.Parse(CurrentIMRoom.ID), ViewModelLocator.IMAudio.IMUserInfo.IM_ID, ViewModelLocator.IMAudio.IMUserInfo.IM_Token, (status) =>
              {
                  if (status >= 0)
                  {
                      CurrentMsgAdd(new IMContent { MsgType = IMMsgType.GroupSystem, SenderContent = "已开启语音" });
                  }
                  else
                  {
                      CurrentMsgAdd(new IMContent { MsgType = IMMsgType.GroupSystem, SenderContent = "开启语音失败" });
                      LogHepler.WriteLog($"enter_audio failed code {status}", "log\\im.log");
                  }

              });
        }
        /// <summary>
        /// True while no audio room is active. A successful join sets it false and the ExitRoom
        /// callback sets it true, which is what EnterIntoRoom waits on.
        /// </summary>
        private bool DevEnd = true;
        private void EndDevices()
        {
            ViewModelLocator.IMAudio.tRTCManger.ExitRoom((status) =>
            {
                DevEnd = true;
            });
        }

        private void SettingIMRoom()
        {
            // TryParse leaves userLimit at 0 for an empty or non-numeric User_Limit: "20" gives
            // 20, "" gives 0.
            int.TryParse(CurrentIMRoom.User_Limit, out int userLimit);
            // Opens the create-room window in modify mode, prefilled from the current room. The
            // password switch starts on when Join_Pass is non-empty.
            WindowManagementHelper.WinShow<IMRoomCreateWin>(WindowsResources.IMRoomCreateWin, WindowsResources.AccelerMain, true, new IMCreateRoomViewModel()
            {
                IMRoomAnnouncement = CurrentIMRoom.Announcement,
                IMRoomMembersNum = userLimit,
                IMRoomName = CurrentIMRoom.Title,
                IMRoomPassword = CurrentIMRoom.Join_Pass,
                IMRoomPasswordOpen = !string.IsNullOrEmpty(CurrentIMRoom.Join_Pass),
                RoomEnum = CreateRoomEnum.modify,
                Display_Id = CurrentIMRoom.Display_Id
            });
        }
        private void FavCurrentRoom()
        {
            // An already-favourited room is unfavourited instead, so this command acts as a
            // toggle.
            if (CurrentIMRoom.Fav)
            {
                UnFavCurrentRoom();
                return;
            }
            // The request is not awaited and its result is not checked. Fav flips locally at once.
            Task.Factory.StartNew(() =>
            {
                NetIMRoomFav netRoomFav = new NetIMRoomFav(ViewModelLocator.UserLogInfo.UserInfo.Token, CurrentIMRoom.Display_Id);
                netRoomFav.Fire();
            });
            CurrentIMRoom.Fav = true;
        }

        private void UnFavCurrentRoom()
        {
            // Mirrors FavCurrentRoom: the request runs on a worker and Fav is cleared immediately.
            Task.Factory.StartNew(() =>
            {
                NetIMRoomUnFav netRoomUnFav = new NetIMRoomUnFav(ViewModelLocator.UserLogInfo.UserInfo.Token, CurrentIMRoom.Display_Id);
                netRoomUnFav.Fire();
            });
            CurrentIMRoom.Fav = false;
        }

        /// <summary>
        /// Pages through the group members, passing page_index as the next sequence (0 on the first
        /// call) and accumulating the pages in earlierUsers. For example, a first page of 50
        /// members with NexSeq 50 recurses with 50 and that list; a final page of 20 with NexSeq 0
        /// sends all 70 identifiers to GetRoomUserInfo. A nonzero code stops the paging and leaves
        /// the member list unchanged.
        /// </summary>
        public void GetRoomUsers(int page_index = 0, List<GroupMemberInfo> earlierUsers = null)
        {
            ViewModelLocator.IMAudio.GetGroupMemberInfoList(new GroupGetMemberInfoListParam() { kTIMGroupGetMemberInfoListParamGroupId = CurrentIMRoom.IM_RoomId, kTIMGroupGetMemberInfoListParamNextSeq = (ulong)page_index }, new TIMClient.GroupGetMemberInfoListResultDelegate(g =>
            {
                if (g.code == 0)
                {
                    var groupUsers = (earlierUsers ?? new List<GroupMemberInfo>()).Concat(g.GroupGetMemberInfoListResult.kTIMGroupGetMemberInfoListResultInfoArray).ToList();
                    if (g.GroupGetMemberInfoListResult.kTIMGroupGetMemberInfoListResultNexSeq != 0)
                    {
                        GetRoomUsers((int)g.GroupGetMemberInfoListResult.kTIMGroupGetMemberInfoListResultNexSeq, groupUsers);
                        return;
                    }

                    List<string> user_id = groupUsers.Select((x) => x.kTIMGroupMemberInfoIdentifier).ToList();
                    GetRoomUserInfo(user_id, groupUsers);
                }
            }));
        }



        private void KeyDownSend(object e)
        {
            // The parameter must be a KeyEventArgs, and only the Return key sends.
            var keyEvent = e as KeyEventArgs;

            if (keyEvent.Key == Key.Return)
            {
                SendMsg();
            }
        }

        private void SendMsg()
        {
            // A blank input is not sent; the tooltip flag is raised instead.
            if (string.IsNullOrWhiteSpace(RoomSendMsg))
            {
                ToolTips = true;
                return;
            }
            // LocalMsgFilter decides whether the text is plain text or a room share, and for a
            // share supplies the parsed room in FilterData.
            var filterData = ViewModelLocator.IMAudio.LocalMsgFilter(RoomSendMsg);
            TMessage tmessage = new TMessage();
            switch (filterData.MsgType)
            {
                case LocalCustomElemType.none:
                case LocalCustomElemType.text:
                    tmessage = new TMessage()
                    {
                        kTIMMsgElemArray = new List<Elem>()
                        {
                            new TextElem()
                            {
                                kTIMElemType = TIMElemType.TIM_TEXT_ELEM,
                                kTIMTextElemContent = RoomSendMsg
                            }
                        }
                    };
                    // Plain text is echoed into the chat and the input cleared before the send
                    // result arrives, so a failed send leaves the line in place plus a timeout
                    // notice.
                    CurrentMsgAdd(new IMContent { MsgType = IMMsgType.Text, SenderContent = RoomSendMsg, SenderID = CurrentUserInfo?.User_ID, SenderName = CurrentUserInfo?.User_Nick, UserIcon = CurrentUserInfo?.Icon });
                    RoomSendMsg = string.Empty;
                    break;
                case LocalCustomElemType.share_room:
                    // A room share is sent as a custom element by ShareRoom into the current room,
                    // and the method returns without sending any text.
                    ShareRoom(filterData.FilterData as IMRoom, false);
                    RoomSendMsg = string.Empty;
                    return;
            }

            // Only a nonzero result code produces feedback, as a system notice.
            ViewModelLocator.IMAudio.SendIMMsg(CurrentIMRoom.IM_RoomId, TIMConvType.TIM_GROUP, tmessage, (m) =>
            {
                if (m.code != 0)
                {
                    CurrentMsgAdd(new IMContent { MsgType = IMMsgType.GroupSystem, SenderContent = "消息发送超时。" });
                }
            });
        }



        /// <summary>
        /// 获取群成员资料列表
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="user_info"></param>
        public void GetRoomUserInfo(List<string> user_id, List<GroupMemberInfo> user_info)
        {
            // Builds one row per returned profile by matching group member info on the identifier.
            // A profile with no matching member gets a null IM_GroupInfo and IsOwner false. A
            // nonzero code leaves the list unchanged.
            ViewModelLocator.IMAudio.ProfileGetUserProfileList(user_id, (u) =>
            {
                if (u.code == 0)
                {
                    var userprofiles = u.UserProfiles.Select((user) =>
                    {
                        var userDetail = new IMLocalUserInfo()
                        {
                            Icon = user.kTIMUserProfileFaceUrl,
                            User_ID = user.kTIMUserProfileIdentifier,
                            User_Nick = user.kTIMUserProfileNickName,
                            IM_Data = user,
                            IM_GroupInfo = user_info?.Find((x) => x.kTIMGroupMemberInfoIdentifier == user.kTIMUserProfileIdentifier),
                            IsOwner = user_info?.Find((x) => x.kTIMGroupMemberInfoIdentifier == user.kTIMUserProfileIdentifier)?.kTIMGroupMemberInfoMemberRole == TIMGroupMemberRole.TIM_GROUP_MEMBER_ROLE_OWNER
                        };
                        return userDetail;
                    });

                    // OrderByDescending on the bool puts owners first and keeps the other members
                    // in profile order, because the sort is stable.
                    CurrentRoomUserInfos = new ObservableCollection<IMLocalUserInfo>(userprofiles.OrderByDescending((x) => x.IsOwner));
                }
            });
        }

        /// <summary>
        /// 添加消息
        /// </summary>
        /// <param name="mContent"></param>
        public void CurrentMsgAdd(IMContent mContent)
        {
            // Runs on the UI thread, so callers on worker or SDK callback threads can use it.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (CurrentMessages.Count > 0)
                {
                    var currenttime = DateTime.Now;
                    // An empty chat gets no marker. For example, if the last message was stamped
                    // 10:00 and this one comes at 10:06, an HH:mm:ss system line is added before
                    // it.
                    if (currenttime.Subtract(CurrentMessages.Last().MsgTimeStamp).TotalMinutes > 5)
                    {
                        CurrentMessages.Add(new IMContent() { MsgType = IMMsgType.GroupSystem, SenderContent = DateTime.Now.ToString("HH:mm:ss") });
                    }
                }

                CurrentMessages.Add(mContent);
            });
        }

        private void InnerShareRoom()
        {
            // Shares the current room into its own chat, using ShareRoom's defaults.
            ShareRoom();
        }
        private void AccelerGame()
        {
            // Switches the main window to its first tab.
            ViewModelLocator.AccelerMain.TabIndex = 0;
        }

        private void ShareRoomStr()
        {
            // Writing to the clipboard throws while another process holds it open. Up to ten
            // attempts are made 10 ms apart, and exceptions are swallowed.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    // The copied text holds the room title and Display_Id, followed by a
                    // [share_room] tag.
                    Clipboard.SetDataObject("邀请您进入KK语音" + CurrentIMRoom.Title + "，房间ID:" + CurrentIMRoom.Display_Id + "[share_room]");
                    break;
                }
                catch
                {
                }

                Thread.Sleep(10);
            }
            ViewModelLocator.IMAudio.ShowMessage("邀请链接复制成功快去吧房间分享给小伙伴吧。");
        }

        /// <summary>
        /// 分享房间
        /// </summary>
        /// <param name="shareroom"></param>
        /// <param name="hallshare"></param>
        public void ShareRoom(IMRoom shareroom = null, bool hallshare = false)
        {
            // A hall share targets the open hall's IM group, so CurrentHallInfo must be set.
            // Otherwise the current room's group is used, and the shared room defaults to the
            // current room.
            string send_room = hallshare ? ViewModelLocator.CurrentHall.CurrentHallInfo.Im_Roomid : CurrentIMRoom.IM_RoomId;
            IMRoom share_room = shareroom == null ? CurrentIMRoom : shareroom;
            ViewModelLocator.IMAudio.SendIMMsg(send_room, TIMConvType.TIM_GROUP, new TMessage()
            {
                kTIMMsgElemArray = new List<Elem>()
                {
                    new CustomElem()
                    {
                        kTIMElemType = TIMElemType.TIM_CUSTOM_ELEM,
                        kTIMCustomElemData=JsonConvert.SerializeObject(new LocalCustomElem()
                        {
                            ElemType= LocalCustomElemType.share_room,
                            ElemData=JsonConvert.SerializeObject(share_room)
                        }),
                        kTIMCustomElemDesc="share_room"
                    }
                }
            }, (s) =>
            {
                // Only a successful send adds the share card, on the UI thread, to the hall chat
                // or to ViewModelLocator.CurrentRoom. A failure shows nothing.
                if (s.code == 0)
                {
                    IMContent msg = new IMContent { MsgType = IMMsgType.ShareRoom, DataContext = share_room, SenderID = ViewModelLocator.IMAudio.IMUserInfo.IM_ID, SenderName = ViewModelLocator.IMAudio.LocalUserInfo?.User_Nick };
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        if (hallshare)
                        {
                            ViewModelLocator.CurrentHall.CurrentMsgAdd(msg);
                        }
                        else
                        {
                            ViewModelLocator.CurrentRoom.CurrentMsgAdd(msg);
                        }
                    });
                }
            });
        }

        public void Dispose()
        {
            // QuitCurrentRoom dereferences CurrentIMRoom, so it is called only while a room is
            // active.
            if (CurrentIMRoom != null)
                QuitCurrentRoom();
        }
    }
}
