// Stand-in for the TIM IM SDK (not served by any registry here): only the members this client calls.
// Arguments of the events raised through TIMGlobal.
using System;
using System.Collections.Generic;
using TIMSDK.Enum;
using TIMSDK.Model;

namespace TIMSDK.API.Core.Command
{
    public class TIMLogArgs : EventArgs
    {
        public TIMLogLevel LogLevel { get; set; }

        public string Log { get; set; }
    }

    public class TIMNetworkStatusListenerArgs : EventArgs
    {
    }

    public class TIMAddRecvNewMsgArgs : EventArgs
    {
        public List<TMessage> MsgArray { get; set; }
    }

    public class TIMGroupTipsEventArgs : EventArgs
    {
        public GroupTipsElem Group_Tip { get; set; }
    }
}
