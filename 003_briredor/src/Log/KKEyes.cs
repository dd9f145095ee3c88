/*
 * Describes one network-check log record. KKeyesData holds the loss, delay and socket-status
 * figures measured for a node, its gateway and its ingress over TCP and UDP, plus a DNS flag.
 * KKEyes wraps that data with the game's ID, name and IsGoBack flag, the node IP and a mode
 * string. With an empty Action suffix, the record's Action is "KKEyes", and the base attaches the
 * machine details.
 */
using System;
using briredor.Log;
namespace briredor.Log
{
    /// <summary>
    /// Typed wrapper around an action string; Value can only be set by the constructor, and the
    /// static KKEyes field is a shared instance with the value "kkeyes".
    /// </summary>
    public sealed class KKEyesAction
    {
        public string Value { get; private set; }
        public KKEyesAction(string value)
        {
            Value = value;
        }
        
        public readonly static KKEyesAction KKEyes = new KKEyesAction("kkeyes");
    }
    /// <summary>
    /// The JsonProperty names set the keys written for each figure when the record is serialized;
    /// the SocketError arrays hold the socket results of the send and receive checks, and they stay
    /// null until assigned.
    /// </summary>
    [Serializable]
    public class KKeyesData
    {
        /// <summary>
        /// 丢包
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "loss")]
        public int loss { get; set; }
        /// <summary>
        /// 平均延迟
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "avg_delay")]
        public int avg_delay { get; set; }
        /// <summary>
        /// 网关丢包
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "gateway_loss")]
        public int gateway_loss { get; set; }
        /// <summary>
        /// 网关平均延迟
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "gateway_avg_delay")]
        public int gateway_avg_delay { get; set; }
        /// <summary>
        /// 发送检测数据包状态
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "send_socksstatus")]
        public System.Net.Sockets.SocketError[] sendsocksstatus { get; set; }
        /// <summary>
        /// 访问节点检测状态信息
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "resocksstatus")]
        public System.Net.Sockets.SocketError[] resocksstatus { get; set; }
        /// <summary>
        /// 入口丢包
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ingress_loss")]
        public int ingress_loss { get; set; }
        /// <summary>
        /// 入口延迟
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ingress_delay")]
        public int ingress_delay { get; set; }
        /// <summary>
        /// udp入口丢包
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "udp_ingress_loss")]
        public int udp_ingress_loss { get; set; }
        /// <summary>
        /// udp入口延迟
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "udp_ingress_delay")]
        public int udp_ingress_delay { get; set; }
        /// <summary>
        /// 发送udp数据状态信息
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "udp_send_socksstatus")]
        public System.Net.Sockets.SocketError[] udp_sendsocksstatus { get; set; }
        /// <summary>
        /// 访问接收udp数据状态信息
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "udp_resocksstatus")]
        public System.Net.Sockets.SocketError[] udp_resocksstatus { get; set; }
        /// <summary>
        /// 域名解析状态
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "dns_state")]
        public bool Dns_State { get; set; }
    }
    /// <summary>
    /// 网络检测
    /// </summary>
    public class KKEyes : NetLog.Base
    {
        public string GameID
        {
            get;
            protected set;
        }

        public KKeyesData KKeyeData
        {
            get;
            protected set;
        }

        public string GameName
        {
            get;
            protected set;
        }

        public string NodeIP
        {
            get;
            protected set;
        }

        public bool IsGoBack
        {
            get;
            protected set;
        }

        public string Mode
        {
            get;
            protected set;
        }

        /// <summary>
        /// Reads ID, IsGoBack and Name from game at once, so game must not be null or the first
        /// assignment throws; later changes to game's properties do not reach the record.
        /// </summary>
        public KKEyes(KKEyesAction action, string UID, BLL.Mode.GameInfo game, string ip, string mode, KKeyesData Data)
            : base(UID, "", true)
        {
            this.GameID = game.ID;
            this.IsGoBack = game.IsGoBack;
            this.GameName = game.Name;
            this.Mode = mode;
            // The KKeyesData object is kept by reference, so any change made to it after
            // construction shows up when the record is serialized.
            this.KKeyeData = Data;
            this.NodeIP = ip;
        }
    }
}
