// Stand-in for the TIM IM SDK (not served by any registry here): only the members this client calls.
// Keeps in this process what the server would: the logged-in user, groups with their members
// (the first user to join a group creates it and owns it), messages per group and user profiles.
// A sent message goes to the group's other members only, as the server delivers it; the sender
// gets no copy back, and this process holds no other user, so no receive event is raised.
using System;
using System.Collections.Generic;
using System.Linq;
using TIMSDK.Enum;
using TIMSDK.Model;

namespace TIMSDK.Core.Client
{
    public static class TIMClient
    {
        public delegate void LoginDelegate(IMResult result);
        public delegate void GroupGetJoinedGroupListDelegate(IMGroupJoinedListResult result);
        public delegate void GroupJoinDelgate(IMResult result);
        public delegate void GroupQuitDelegate(IMResult result);
        public delegate void MsgGetMsgListDelgate(IMMsgListResult result);
        public delegate void GroupGetMemberInfoListResultDelegate(IMGroupMemberInfoListResult result);
        public delegate void UserProfileHandleDelegate(IMUserProfileListResult result);
        public delegate void GroupDeleteMemberDelegate(IMGroupDeleteMemberResult result);
        public delegate void MsgSendNewMsgDelgate(IMResult result);

        private const int ERR_SDK_NOT_INITIALIZED = 6013;
        private const int ERR_SDK_NOT_LOGGED_IN = 6014;
        private const int ERR_INVALID_PARAMETERS = 6017;
        private const int ERR_SVR_GROUP_PERMISSION_DENY = 10007;
        private const int ERR_SVR_GROUP_NOT_FOUND = 10010;
        private const int ERR_SVR_GROUP_ALLREADY_MEMBER = 10013;

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, List<GroupMemberInfo>> Members = new Dictionary<string, List<GroupMemberInfo>>();
        private static readonly Dictionary<string, List<TMessage>> Messages = new Dictionary<string, List<TMessage>>();
        private static readonly Dictionary<string, UserProfile> Profiles = new Dictionary<string, UserProfile>();
        private static string LoginUser;

        internal static bool Inited { get; private set; }

        /// <summary>
        /// The sdkAppId argument is ignored in this stub and only a null config is refused, while
        /// the real SDK initializes for the app that id names.
        /// </summary>
        public static TIMResult IMInit(int sdkAppId, SdKConfig config)
        {
            if (config == null)
            {
                return TIMResult.TIM_ERR_PARAM;
            }
            lock (Sync)
            {
                Inited = true;
            }
            return TIMResult.TIM_SUCC;
        }

        public static TIMResult IMUninit()
        {
            lock (Sync)
            {
                if (!Inited)
                {
                    return TIMResult.TIM_ERR_SDKUNINIT;
                }
                Inited = false;
                LoginUser = null;
                TIMGlobal.Registered = false;
            }
            return TIMResult.TIM_SUCC;
        }

        /// <summary>
        /// Gives this stub assembly's version, not the version of the real SDK.
        /// </summary>
        public static string IMGetSDKVersion()
        {
            return typeof(TIMClient).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The user sig is only checked for being non-empty in this stub; the real SDK has the
        /// server verify it and fails the login when it does not match the user.
        /// </summary>
        public static void IMLogin(string userId, string userSig, LoginDelegate cb)
        {
            var r = new IMResult();
            lock (Sync)
            {
                if (!Inited)
                {
                    Fail(r, ERR_SDK_NOT_INITIALIZED, "sdk not initialized");
                }
                else if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(userSig))
                {
                    Fail(r, ERR_INVALID_PARAMETERS, "user id or user sig is empty");
                }
                else
                {
                    LoginUser = userId;
                    if (!Profiles.ContainsKey(userId))
                    {
                        Profiles[userId] = new UserProfile { kTIMUserProfileIdentifier = userId };
                    }
                }
            }
            Log("IMLogin", r);
            cb?.Invoke(r);
        }

        public static TIMResult IMLogout()
        {
            lock (Sync)
            {
                if (!Inited)
                {
                    return TIMResult.TIM_ERR_SDKUNINIT;
                }
                if (LoginUser == null)
                {
                    return TIMResult.TIM_ERR_NOTLOGIN;
                }
                LoginUser = null;
            }
            return TIMResult.TIM_SUCC;
        }

        /// <summary>
        /// helloMsg is ignored in this stub; the real SDK sends it with the join request.
        /// </summary>
        public static void IMGroupJoin(string groupId, string helloMsg, GroupJoinDelgate cb)
        {
            var r = new IMResult();
            GroupTipsElem tip = null;
            lock (Sync)
            {
                if (LoggedIn(r))
                {
                    if (string.IsNullOrEmpty(groupId))
                    {
                        Fail(r, ERR_INVALID_PARAMETERS, "group id is empty");
                    }
                    else
                    {
                        var created = !Members.TryGetValue(groupId, out var list);
                        if (created)
                        {
                            list = Members[groupId] = new List<GroupMemberInfo>();
                        }
                        if (list.Any(x => x.kTIMGroupMemberInfoIdentifier == LoginUser))
                        {
                            Fail(r, ERR_SVR_GROUP_ALLREADY_MEMBER, "already a group member");
                        }
                        else
                        {
                            list.Add(new GroupMemberInfo
                            {
                                kTIMGroupMemberInfoIdentifier = LoginUser,
                                kTIMGroupMemberInfoMemberRole = created ? TIMGroupMemberRole.TIM_GROUP_MEMBER_ROLE_OWNER : TIMGroupMemberRole.TIM_GROUP_MEMBER_ROLE_MEMBER
                            });
                            tip = Tip(groupId, TIMGroupTipType.Join);
                        }
                    }
                }
            }
            Log("IMGroupJoin", r);
            cb?.Invoke(r);
            if (tip != null)
            {
                TIMGlobal.GroupTip(tip);
            }
        }

        public static void IMGroupQuit(string groupId, GroupQuitDelegate cb)
        {
            var r = new IMResult();
            lock (Sync)
            {
                if (LoggedIn(r))
                {
                    if (groupId == null || !Members.TryGetValue(groupId, out var list))
                    {
                        Fail(r, ERR_SVR_GROUP_NOT_FOUND, "group not found");
                    }
                    else if (list.RemoveAll(x => x.kTIMGroupMemberInfoIdentifier == LoginUser) == 0)
                    {
                        Fail(r, ERR_SVR_GROUP_PERMISSION_DENY, "not a group member");
                    }
                }
            }
            Log("IMGroupQuit", r);
            cb?.Invoke(r);
        }

        public static void IMGroupGetJoinedGroupList(GroupGetJoinedGroupListDelegate cb)
        {
            var r = new IMGroupJoinedListResult();
            lock (Sync)
            {
                if (LoggedIn(r))
                {
                    r.GroupBaseInfoResult = Members.Where(g => g.Value.Any(x => x.kTIMGroupMemberInfoIdentifier == LoginUser))
                        .Select(g => new GroupBaseInfo { kTIMGroupBaseInfoGroupId = g.Key }).ToList();
                }
            }
            Log("IMGroupGetJoinedGroupList", r);
            cb?.Invoke(r);
        }

        public static void IMGroupGetMemberInfoList(GroupGetMemberInfoListParam param, GroupGetMemberInfoListResultDelegate cb)
        {
            var r = new IMGroupMemberInfoListResult();
            lock (Sync)
            {
                if (LoggedIn(r))
                {
                    if (param?.kTIMGroupGetMemberInfoListParamGroupId == null || !Members.TryGetValue(param.kTIMGroupGetMemberInfoListParamGroupId, out var list))
                    {
                        Fail(r, ERR_SVR_GROUP_NOT_FOUND, "group not found");
                    }
                    else
                    {
                        // All members come in one page, so the next sequence is always 0.
                        r.GroupGetMemberInfoListResult = new GroupGetMemberInfoListResult { kTIMGroupGetMemberInfoListResultInfoArray = list.ToList() };
                    }
                }
            }
            Log("IMGroupGetMemberInfoList", r);
            cb?.Invoke(r);
        }

        /// <summary>
        /// Only the group's owner may remove members, and not itself.
        /// </summary>
        public static void IMGroupDeleteMember(GroupDeleteMemberParam param, GroupDeleteMemberDelegate cb)
        {
            var r = new IMGroupDeleteMemberResult();
            GroupTipsElem tip = null;
            lock (Sync)
            {
                if (LoggedIn(r))
                {
                    if (param?.kTIMGroupDeleteMemberParamIdentifierArray == null)
                    {
                        Fail(r, ERR_INVALID_PARAMETERS, "no user to remove");
                    }
                    else if (param.kTIMGroupDeleteMemberParamGroupId == null || !Members.TryGetValue(param.kTIMGroupDeleteMemberParamGroupId, out var list))
                    {
                        Fail(r, ERR_SVR_GROUP_NOT_FOUND, "group not found");
                    }
                    else if (!list.Any(x => x.kTIMGroupMemberInfoIdentifier == LoginUser && x.kTIMGroupMemberInfoMemberRole == TIMGroupMemberRole.TIM_GROUP_MEMBER_ROLE_OWNER))
                    {
                        Fail(r, ERR_SVR_GROUP_PERMISSION_DENY, "only the group owner can remove members");
                    }
                    else if (list.RemoveAll(x => x.kTIMGroupMemberInfoIdentifier != LoginUser && param.kTIMGroupDeleteMemberParamIdentifierArray.Contains(x.kTIMGroupMemberInfoIdentifier)) == 0)
                    {
                        Fail(r, ERR_INVALID_PARAMETERS, "no listed user is a removable member");
                    }
                    else
                    {
                        tip = Tip(param.kTIMGroupDeleteMemberParamGroupId, TIMGroupTipType.Kick);
                    }
                }
            }
            Log("IMGroupDeleteMember", r);
            cb?.Invoke(r);
            if (tip != null)
            {
                TIMGlobal.GroupTip(tip);
            }
        }

        /// <summary>
        /// Only a member may send into a group. The message is kept with the group; it is not
        /// handed back to the sender.
        /// </summary>
        public static void IMMsgSendNewMsg(string convId, TIMConvType convType, TMessage msg, MsgSendNewMsgDelgate cb)
        {
            var r = new IMResult();
            lock (Sync)
            {
                if (LoggedIn(r))
                {
                    if (msg == null || string.IsNullOrEmpty(convId))
                    {
                        Fail(r, ERR_INVALID_PARAMETERS, "conversation id or message is empty");
                    }
                    else if (!Members.TryGetValue(convId, out var list))
                    {
                        Fail(r, ERR_SVR_GROUP_NOT_FOUND, "group not found");
                    }
                    else if (!list.Any(x => x.kTIMGroupMemberInfoIdentifier == LoginUser))
                    {
                        Fail(r, ERR_SVR_GROUP_PERMISSION_DENY, "not a group member");
                    }
                    else
                    {
                        msg.kTIMMsgConvId = convId;
                        msg.kTIMMsgConvType = convType;
                        msg.kTIMMsgSender = LoginUser;
                        msg.kTIMMsgServerTime = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        if (!Messages.TryGetValue(convId, out var kept))
                        {
                            kept = Messages[convId] = new List<TMessage>();
                        }
                        kept.Add(msg);
                    }
                }
            }
            Log("IMMsgSendNewMsg", r);
            cb?.Invoke(r);
        }

        /// <summary>
        /// Returns up to the asked count of the group's kept messages: the oldest ones, oldest
        /// first, when forward; else the newest ones, newest first.
        /// </summary>
        public static void IMMsgGetMsgList(string convId, TIMConvType convType, MsgGetMsgListParam param, MsgGetMsgListDelgate cb)
        {
            var r = new IMMsgListResult();
            lock (Sync)
            {
                if (LoggedIn(r))
                {
                    if (param == null || string.IsNullOrEmpty(convId))
                    {
                        Fail(r, ERR_INVALID_PARAMETERS, "conversation id or parameter is empty");
                    }
                    else if (Messages.TryGetValue(convId, out var kept))
                    {
                        IEnumerable<TMessage> list = kept.Where(x => x.kTIMMsgConvType == convType);
                        if (!param.kTIMMsgGetMsgListParamIsForward)
                        {
                            list = list.Reverse();
                        }
                        r.IMMessage_Array = (param.kTIMMsgGetMsgListParamCount > 0 ? list.Take(param.kTIMMsgGetMsgListParamCount) : list).ToList();
                    }
                }
            }
            Log("IMMsgGetMsgList", r);
            cb?.Invoke(r);
        }

        public static TIMResult IMMsgReportReaded(string convId, TIMConvType convType, TMessage msg)
        {
            lock (Sync)
            {
                if (!Inited)
                {
                    return TIMResult.TIM_ERR_SDKUNINIT;
                }
                if (LoginUser == null)
                {
                    return TIMResult.TIM_ERR_NOTLOGIN;
                }
                if (msg == null || convId == null || !Messages.TryGetValue(convId, out var kept) || !kept.Contains(msg) || msg.kTIMMsgConvType != convType)
                {
                    return TIMResult.TIM_ERR_CONV;
                }
                msg.kTIMMsgIsRead = true;
            }
            return TIMResult.TIM_SUCC;
        }

        /// <summary>
        /// Profiles of the listed users that are known (every user that has logged in); unknown
        /// users are left out. An empty list is refused like a missing one.
        /// </summary>
        public static void IMProfileGetUserProfileList(GetProfileListParam param, UserProfileHandleDelegate cb)
        {
            var r = new IMUserProfileListResult();
            lock (Sync)
            {
                if (LoggedIn(r))
                {
                    if (param?.kTIMFriendShipGetProfileListParamIdentifierArray == null || param.kTIMFriendShipGetProfileListParamIdentifierArray.Count == 0)
                    {
                        Fail(r, ERR_INVALID_PARAMETERS, "identifier array is empty");
                    }
                    else
                    {
                        r.UserProfiles = param.kTIMFriendShipGetProfileListParamIdentifierArray.Where(Profiles.ContainsKey).Select(x => Profiles[x]).ToList();
                    }
                }
            }
            Log("IMProfileGetUserProfileList", r);
            cb?.Invoke(r);
        }

        private static bool LoggedIn(IMResult r)
        {
            if (!Inited)
            {
                Fail(r, ERR_SDK_NOT_INITIALIZED, "sdk not initialized");
            }
            else if (LoginUser == null)
            {
                Fail(r, ERR_SDK_NOT_LOGGED_IN, "not logged in");
            }
            return r.code == 0;
        }

        private static void Fail(IMResult r, int code, string desc)
        {
            r.code = code;
            r.desc = desc;
        }

        private static GroupTipsElem Tip(string groupId, TIMGroupTipType type)
        {
            return new GroupTipsElem
            {
                kTIMElemType = TIMElemType.TIM_GROUP_TIPS_ELEM,
                kTIMGroupTipsElemGroupId = groupId,
                kTIMGroupTipsElemTipType = type,
                kTIMGroupTipsElemOpUserInfo = Profiles[LoginUser]
            };
        }

        private static void Log(string api, IMResult r)
        {
            TIMGlobal.Log(r.code == 0 ? TIMLogLevel.Info : TIMLogLevel.Error, string.Format("{0} code:{1} desc:{2}", api, r.code, r.desc));
        }
    }
}
