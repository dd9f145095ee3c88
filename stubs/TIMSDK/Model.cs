// Stand-in for the TIM IM SDK (not served by any registry here): only the members this client calls.
// Messages, elements, parameters and results exchanged with TIMClient.
using System.Collections.Generic;
using TIMSDK.Enum;

namespace TIMSDK.Model
{
    /// <summary>
    /// Only the group type is defined here, unlike the SDK, which also has one-to-one and system
    /// conversation types.
    /// </summary>
    public enum TIMConvType
    {
        TIM_GROUP = 2,
        kTIMConv_Group = TIM_GROUP,
    }

    public class SdKConfig
    {
        public string kTIMSdkConfigLogFilePath { get; set; }

        public string kTIMSdkConfigConfigFilePath { get; set; }
    }

    public class Elem
    {
        public TIMElemType kTIMElemType { get; set; }
    }

    public class TextElem : Elem
    {
        public string kTIMTextElemContent { get; set; }
    }

    public class CustomElem : Elem
    {
        public string kTIMCustomElemData { get; set; }

        public string kTIMCustomElemDesc { get; set; }
    }

    public class GroupTipsElem : Elem
    {
        public string kTIMGroupTipsElemGroupId { get; set; }

        public TIMGroupTipType kTIMGroupTipsElemTipType { get; set; }

        public UserProfile kTIMGroupTipsElemOpUserInfo { get; set; }
    }

    public class TMessage
    {
        public string kTIMMsgConvId { get; set; }

        public TIMConvType kTIMMsgConvType { get; set; }

        public string kTIMMsgSender { get; set; }

        public long kTIMMsgRand { get; set; }

        public bool kTIMMsgIsRead { get; set; }

        /// <summary>
        /// Seconds since 1970-01-01 UTC, set by the SDK when the message is sent.
        /// </summary>
        public ulong kTIMMsgServerTime { get; set; }

        public List<Elem> kTIMMsgElemArray { get; set; } = new List<Elem>();
    }

    public class UserProfile
    {
        public string kTIMUserProfileIdentifier { get; set; }

        public string kTIMUserProfileNickName { get; set; }

        public string kTIMUserProfileFaceUrl { get; set; }
    }

    public class GroupBaseInfo
    {
        public string kTIMGroupBaseInfoGroupId { get; set; }
    }

    public class GroupMemberInfo
    {
        public string kTIMGroupMemberInfoIdentifier { get; set; }

        public TIMGroupMemberRole kTIMGroupMemberInfoMemberRole { get; set; }
    }

    public class MsgGetMsgListParam
    {
        public int kTIMMsgGetMsgListParamCount { get; set; }

        public bool kTIMMsgGetMsgListParamIsRamble { get; set; }

        public bool kTIMMsgGetMsgListParamIsForward { get; set; }
    }

    public class GroupGetMemberInfoListParam
    {
        public string kTIMGroupGetMemberInfoListParamGroupId { get; set; }

        /// <summary>
        /// Where the member list goes on: 0 for the first page, else the next sequence the
        /// previous page gave back.
        /// </summary>
        public ulong kTIMGroupGetMemberInfoListParamNextSeq { get; set; }
    }

    public class GetProfileListParam
    {
        public List<string> kTIMFriendShipGetProfileListParamIdentifierArray { get; set; }
    }

    public class GroupDeleteMemberParam
    {
        public string kTIMGroupDeleteMemberParamGroupId { get; set; }

        public List<string> kTIMGroupDeleteMemberParamIdentifierArray { get; set; }

        public string kTIMGroupDeleteMemberParamUserData { get; set; }
    }

    public class GroupGetMemberInfoListResult
    {
        public List<GroupMemberInfo> kTIMGroupGetMemberInfoListResultInfoArray { get; set; }

        public ulong kTIMGroupGetMemberInfoListResultNexSeq { get; set; }
    }

    public class IMResult
    {
        public int code { get; set; }

        public string desc { get; set; }
    }

    public class IMGroupDeleteMemberResult : IMResult
    {
    }

    public class IMGroupJoinedListResult : IMResult
    {
        public List<GroupBaseInfo> GroupBaseInfoResult { get; set; } = new List<GroupBaseInfo>();
    }

    public class IMMsgListResult : IMResult
    {
        public List<TMessage> IMMessage_Array { get; set; } = new List<TMessage>();
    }

    public class IMGroupMemberInfoListResult : IMResult
    {
        public GroupGetMemberInfoListResult GroupGetMemberInfoListResult { get; set; }
    }

    public class IMUserProfileListResult : IMResult
    {
        public List<UserProfile> UserProfiles { get; set; } = new List<UserProfile>();
    }
}
