// Stand-in for the TIM IM SDK (not served by any registry here): only the members this client calls.
// Events of the SDK; they are raised only after RegisterTIMCallBack, until IMUninit.
using System;
using TIMSDK.API.Core.Command;
using TIMSDK.Enum;
using TIMSDK.Model;

namespace TIMSDK
{
    public enum TIMResult
    {
        TIM_SUCC = 0,
        TIM_ERR_SDKUNINIT = -1,
        TIM_ERR_NOTLOGIN = -2,
        TIM_ERR_PARAM = -4,
        TIM_ERR_CONV = -5,
    }

    public static class TIMGlobal
    {
        internal static volatile bool Registered;

        public static event EventHandler<TIMLogArgs> TIMLogHandler;

#pragma warning disable CS0067 // the stand-in has no network, so its status never changes, and no other user to send a message
        public static event EventHandler<TIMNetworkStatusListenerArgs> TIMNetworkStatusListenerChangedHandler;

        public static event EventHandler<TIMAddRecvNewMsgArgs> TIMAddRecvNewMsgChangedHandler;
#pragma warning restore CS0067

        public static event EventHandler<TIMGroupTipsEventArgs> TIMGroupTipsEventHandler;

        public static void RegisterTIMCallBack()
        {
            Registered = Core.Client.TIMClient.Inited;
        }

        internal static void Log(TIMLogLevel level, string log)
        {
            if (Registered)
            {
                TIMLogHandler?.Invoke(null, new TIMLogArgs { LogLevel = level, Log = log });
            }
        }

        internal static void GroupTip(GroupTipsElem tip)
        {
            if (Registered)
            {
                TIMGroupTipsEventHandler?.Invoke(null, new TIMGroupTipsEventArgs { Group_Tip = tip });
            }
        }
    }
}
