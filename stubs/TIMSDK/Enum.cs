// Stand-in for the TIM IM SDK (not served by any registry here): only the members this client calls.
// Enums of elements, member roles, group tips and log levels.
using System.ComponentModel;

namespace TIMSDK.Enum
{
    public enum TIMElemType
    {
        TIM_TEXT_ELEM = 0,
        kTIMElem_Text = TIM_TEXT_ELEM,
        TIM_CUSTOM_ELEM = 3,
        TIM_GROUP_TIPS_ELEM = 8,
    }

    public enum TIMGroupMemberRole
    {
        TIM_GROUP_MEMBER_ROLE_MEMBER = 200,
        TIM_GROUP_MEMBER_ROLE_OWNER = 400,
    }

    public enum TIMGroupTipType
    {
        [Description("加入房间")]
        Join = 1,
        [Description("移除了成员")]
        Kick = 3,
    }

    public enum TIMLogLevel
    {
        Info = 3,
        Error = 5,
    }
}
