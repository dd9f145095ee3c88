/*
 * Defines the log records that are serialized to JSON and posted to a log server, and the
 * queue-driven sender. Base fills each record derived from it with the UID, an Action made of the
 * class name plus a suffix, version, guid, channel and, on request, the ComputerInfo singleton.
 * Its machine and timestamp getters read live values at each serialization. LogServer.Log and
 * LogInterface put the serialize-and-post work on a QueueAppendable, LogEx runs it on the calling
 * thread, and Stop and Wait act on that queue. NetLogPost and NetLogInterfacePost are the requests
 * that carry the JSON.
 */
using briredor.BLL.Model;
using briredor.BLL.Mode;
using briredor.Extension;
using briredor.Model;
using briredor.Tools;
using System;
using System.Collections.Generic;

namespace briredor.NetLog
{
    /// <summary>
    /// Getters marked Order = -2 come ahead of properties with no explicit Order when Json.NET
    /// writes a record, so the machine and identity fields lead the JSON.
    /// </summary>
    public class Base: ILog
    {
        [Newtonsoft.Json.JsonProperty(Order = -2)]
        public string MAC
        { 
            // Read from the ComputerInfo singleton on each get, so the value is the one current at
            // serialization time, not at construction.
            get { return BLL.Model.ComputerInfo.Instance.MAC; }
        }

        [Newtonsoft.Json.JsonProperty(Order = -2)]
        public string CPUID 
        {
            get { return BLL.Model.ComputerInfo.Instance.CPUID; }
        }

        [Newtonsoft.Json.JsonProperty(Order = -2)]
        public string DiskID 
        { 
            get { return BLL.Model.ComputerInfo.Instance.DiskID; }
        }

        [Newtonsoft.Json.JsonProperty(Order = -2)]
        public string IP 
        { 
            get { return BLL.Model.ComputerInfo.Instance.IP; }
        }

        [Newtonsoft.Json.JsonProperty(Order = -2)]
        public string UID { get; protected set; }

        /// <summary>
        /// 加速器的时间
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Order = -2)]
        public string Timestamp
        {
            // Creates and fires a new NetTimestamp on every read, so each serialization runs it
            // again, and two reads can return different values.
            get
            {
                BLL.NetService.NetTimestamp time = new BLL.NetService.NetTimestamp();
                time.Fire();
                return time.Timestamp;
            }
        }

        [Newtonsoft.Json.JsonProperty(Order = -2)]
        public string LanIP 
        {
            get { return BLL.Model.ComputerInfo.Instance.LocalIp; }
        }

        [Newtonsoft.Json.JsonProperty(Order = -2)]
        public string SerialNumber
        {
            get {return BLL.Model.ComputerInfo.Instance.SerialNumber;}
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        public string Action
        {
            get;
            protected set;
        }

        public string Guid
        {
            get;
            protected set;
        }

        public string Channel { get; protected set; }
        
        /// <summary>
        /// Set only when the constructor's computerinfo flag is true; otherwise it stays null.
        /// </summary>
        public BLL.Model.ComputerInfo Info
        {
            get;
            protected set;
        }

        /// <summary>
        /// Action is the runtime class name followed by the suffix, and a null suffix joins as
        /// empty: Login gives "Login", while GameOperate with Add gives "GameOperateadd". Version,
        /// guid and channel are read once here, unlike the live machine getters.
        /// </summary>
        public Base(string UID, string Action = null, bool computerinfo = true)
        {
            this.UID = UID;
            this.Action = this.GetType().Name + Action;
            this.Version = AppHelper.GetVersion();
            Guid = AppHelper.GetGuid();
            Channel = AppHelper.GetChannel();
            if (computerinfo)
            {
                Info = BLL.Model.ComputerInfo.Instance;
            }
        }
    }

    /// <summary>
    /// 绑定社交账号
    /// </summary>
    public class BindAccount : NetBase
    {
        /// <summary>
        /// Passes a null UID to NetBase, so bind records carry no user ID.
        /// </summary>
        public string Account { get; protected set; }

        public BindAccount(int Code, string Message, string Account)
            : base(Code, Message ,null)
        {
            this.Account = Account;
        }
    }
    
    /// <summary>
    /// 加速器故障
    /// </summary>
    public class AcceleratorError : Base
    {
        /// <summary>
        /// 方法名
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "methodname")]
        public string MethodName { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "errormessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Leaves out the machine details and uses an empty suffix, so Action is
        /// "AcceleratorError"; uid defaults to null.
        /// </summary>
        public AcceleratorError(string methodname, string errormessage, string uid = null)
            : base(uid, string.Empty, false)
        {
            this.MethodName = methodname;
            this.ErrorMessage = errormessage;
        }
    }
    
    /// <summary>
    /// The private constructor limits the actions to the static instances below; GameOperate
    /// appends the chosen Value to its Action.
    /// </summary>
    public sealed class GameOperateAction
    {
        public string Value { get; private set; }
        private GameOperateAction(string value)
        {
            Value = value;
        }

        public readonly static GameOperateAction Add = new GameOperateAction("add");

        public readonly static GameOperateAction Remove = new GameOperateAction("remove");

        public readonly static GameOperateAction Start = new GameOperateAction("start");
        public readonly static GameOperateAction Finish = new GameOperateAction("finish");
        public readonly static GameOperateAction Fail = new GameOperateAction("fail");
        public readonly static GameOperateAction Stop = new GameOperateAction("stop");

        /// <summary>
        /// 搜索
        /// </summary>
        public readonly static GameOperateAction Search = new GameOperateAction("search");
    }

    /// <summary>
    /// 游戏添加、移除
    /// </summary>
    public class GameOperate : Base
    {
        public string GameID
        {
            get;
            protected set;
        }
        public string Data
        {
            get;
            protected set;
        }

        /// <summary>
        /// Action becomes "GameOperate" plus the value, e.g. Start gives "GameOperatestart", and
        /// the machine details are attached.
        /// </summary>
        public GameOperate(GameOperateAction action, string UID, string GameID, string Data)
            : base(UID, action.Value,true)
        {
            this.GameID = GameID;
            this.Data = Data;
        }
    }

    /// <summary>
    /// 游戏加速状态
    /// </summary>
    public class GameStatus : ILog
    {
        /// <summary>
        /// GameStatus implements ILog directly instead of deriving from Base, so it carries none of
        /// the machine, UID or version fields; only the keys named here are written.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "lag")]
        public string Delay { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "loss")]
        public string Loss { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "node_ip")]
        public string NodeIP { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "game_id")]
        public string HeartbeatGameID { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "cn_game_id")]
        public string HeartbeatCnGameID { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "mode")]
        public string HeartbeatType { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "hostname")]
        public string Domain { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "serve_type")]
        public string Serve_Type { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "acc_mode")]
        public string AccMode { get; set; }

        /// <summary>
        /// Only Foreign sets cn_game_id to "0"; Inland and OpenEmu copy the game ID, so "123" gives
        /// "123". heartbeatType defaults to "tcp", and serveType defaults to domestic_game and is
        /// turned into text through EnumHelper.GetDescription.
        /// </summary>
        public GameStatus(string delay, string loss, string nodeIP, string heartbeatGameID, NetworkArea area, string heartbeatType = "tcp",
            string domain="", string accType ="", ServeType serveType = ServeType.domestic_game)
        {
            this.Delay = delay;
            this.Loss = loss;
            this.NodeIP = nodeIP;
            this.HeartbeatGameID = heartbeatGameID;
            this.HeartbeatCnGameID = (area == NetworkArea.Foreign)? "0" : heartbeatGameID; //1表示国内，0表示国外
            this.HeartbeatType = heartbeatType;
            this.Domain = domain;
            this.AccMode = accType;
            this.Serve_Type = EnumHelper.GetDescription(serveType);
        }
    }

    /// <summary>
    /// Same pattern as GameOperateAction: the private constructor limits the values to the six
    /// static instances for virtual-adapter and network-reset outcomes.
    /// </summary>
    public sealed class LocalNetOperateAction
    {
        public string Value { get; private set; }
        private LocalNetOperateAction(string value)
        {
            Value = value;
        }

        //1.虚拟网卡
        public readonly static LocalNetOperateAction InstallVirtualNetSucceed = new LocalNetOperateAction("installvirtualnet_succeed");
        public readonly static LocalNetOperateAction InstallVirtualNetFail = new LocalNetOperateAction("installvirtualnet_failed");
        public readonly static LocalNetOperateAction RemoveVirtualNetSucceed = new LocalNetOperateAction("removevirtualnet_succeed");
        public readonly static LocalNetOperateAction RemoveVirtualNetFail = new LocalNetOperateAction("removevirtualnet_failed");

        //2.重置网络
        public readonly static LocalNetOperateAction ResetNetSucceed = new LocalNetOperateAction("resetnet_succeed");
        public readonly static LocalNetOperateAction ResetNetFail = new LocalNetOperateAction("resetnet_failed");
    }

    public class LocalNetOperate : Base
    {
        /// <summary>
        /// Adds no fields of its own; Action becomes "LocalNetOperate" plus the value, e.g.
        /// "LocalNetOperateresetnet_failed", and the machine details are attached.
        /// </summary>
        public LocalNetOperate(LocalNetOperateAction action, string UID)
            : base(UID, action.Value, true)
        {
        }
    }

    /// <summary>
    /// 登陆
    /// </summary>
    public class Login : NetBase
    {
        public string Account { get; protected set; }

        public Login(int Code, string Message, string Account, string UID = null)
            : base(Code,Message, UID)
        {
            this.Account = Account;
        }
    }

    /// <summary>
    /// POST request whose body is the JSON text as given; it turns off IsWithHeader, IsJSONResult
    /// and IsPutUIMessage, and it targets the log server address.
    /// </summary>
    internal class NetLogPost : briredor.BLL.NetService.NetBase
    {
        public string PostData
        {
            get;
            protected set;
        }

        /// <summary>
        /// Joins ServerAddress and Path with no separator, so with Path "/tracelog/" the address
        /// must not end in a slash, or the URL gets a double slash.
        /// </summary>
        public override string GetFullPath()
        {
            return LogServer.ServerAddress + Path;
        }
        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                return PostData;
            }
            catch
            {
                return string.Empty;
            }
        }
        public NetLogPost(string path, string data)
        {
            this.Path = path;
            this.Method = "POST";
            this.IsWithHeader = false;
            this.IsJSONResult = false;

            this.IsPutUIMessage = false;

            PostData = data;
        }
    }

    /// <summary>
    /// 日志接口的post请求
    /// </summary>
    internal class NetLogInterfacePost : briredor.BLL.NetService.NetBase
    {
        public string PostData
        {
            get;
            protected set;
        }

        /// <summary>
        /// Sends the JSON as one form field named data, joined with "&amp;" and "="; if building
        /// the body throws, a warning goes to ErrorHelper and the body is empty.
        /// </summary>
        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                return (new List<Extension.Tuple<string, string>>()
                    {
                        Extension.Tuple.Create("data",PostData),
                    }).JointString(true, "&", "=");
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex?.TargetSite?.Name, GlobalErrorType.warning, true);
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike NetLogPost, this request carries a token, has a 5000 ms timeout and leaves the
        /// header setting as the base has it.
        /// </summary>
        public NetLogInterfacePost(BLL.NetService.TokenInfo token, string path, string data)
        {
            this.Token = token;
            this.Path = path;
            this.Method = "POST";
            this.RequestTimeOut = 5000;
            this.IsJSONResult = false;
            this.IsPutUIMessage = false;

            PostData = data;
        }
    }
    
    /// <summary>
    /// Process-wide sender: Lazy in its default mode builds the single instance once, even when the
    /// first access to Instance comes from several threads.
    /// </summary>
    public sealed class LogServer
    {
        /// <summary>
        /// The log server the records are posted to.
        /// </summary>
        public static string ServerAddress { get; set; } = "https://log.example";

        private static readonly Lazy<LogServer> lazy = new Lazy<LogServer>(() => { return new LogServer(); });
        public static LogServer Instance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// One queue shared by Log and LogInterface; Stop disposes it and Wait waits on it.
        /// </summary>
        QueueAppendable queue = new QueueAppendable();

        private LogServer()
        {
            
        }

        /// <summary>
        /// Serializes only when the queued action runs, not when Log is called, so the live getters
        /// such as Timestamp are read at that point. The whole JSON is lower-cased, keys and values
        /// alike, and any exception is swallowed, so a failed post leaves no trace.
        /// </summary>
        public void Log(ILog log)
        {
            string path = "/tracelog/";

            Action action = null;
            action = () =>
            {
                try
                {
                    string res = Newtonsoft.Json.JsonConvert.SerializeObject(log).ToLower();
                    NetLogPost post = new NetLogPost(path, res);
                    post.Fire();
                }
                catch (Exception)
                {
                }
            };
            this.queue.Append(action);
        }

        /// <summary>
        /// Performs the same lower-cased serialize-and-post as Log, but on the calling thread and
        /// outside the queue; exceptions are swallowed as well.
        /// </summary>
        public void LogEx(ILog log)
        {
            string path = "/tracelog/";

            try
            {
                string res = Newtonsoft.Json.JsonConvert.SerializeObject(log).ToLower();
                NetLogPost post = new NetLogPost(path, res);
                post.Fire();
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Queues a post of the record's JSON to the given path with the token; unlike Log, the
        /// JSON keeps its case. DefaultProcess on the response code is switched off after Fire
        /// returns.
        /// </summary>
        public void LogInterface(BLL.NetService.TokenInfo token, string path, ILog log)
        {
            Action action = new Action(() =>
            {
                try
                {
                    string res = Newtonsoft.Json.JsonConvert.SerializeObject(log);
                    NetLogInterfacePost post = new NetLogInterfacePost(token, path, res);
                    post.Fire();
                    post.Code.DefaultProcess = false;
                }
                catch
                {

                }
            });
            this.queue.Append(action);
        }

        /// <summary>
        /// Disposes the shared queue, so it belongs after the last Log or LogInterface call; Wait
        /// returns the queue's own result for a wait of up to ms milliseconds.
        /// </summary>
        public void Stop()
        {
            this.queue.Dispose();
        }

        public bool Wait(int ms)
        {
            return this.queue.Wait(ms);
        }
    }

    /// <summary>
    /// Adds a result code and message to account-related records; it passes a null suffix, so
    /// Action is the subclass name alone, e.g. "Signup", and the machine details are always
    /// attached.
    /// </summary>
    public class NetBase: Base
    {
        public int Code { get; protected set; }
        public string Message { get; protected set; }

        public NetBase(int Code, string Message, string UID)
            : base(UID, null, true)
        {
            this.UID = UID;
            this.Code = Code;
            this.Message = Message;
        }
    }

    
    public class PurchaseStatus : Base
    {
        /// <summary>
        /// 支付状态
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "pay_status")]
        public string PayStatus { get; set; }

        /// <summary>
        /// 支付渠道
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "pay_method")]
        public string PayMethod { get; set; }

        /// <summary>
        /// 支付的卡类型
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "paycardtype")]
        public string PayCardType { get; set; }
        
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string OrderId { get; set; }

        /// <summary>
        /// The status is stored as its description text and the method as its Value; a null
        /// payMethod leaves pay_method null, and Action is "PurchaseStatus".
        /// </summary>
        public PurchaseStatus(PayStatus status, string payCardType, PayMethod payMethod, string orderId, string uid)
            : base(uid, string.Empty, true)
        {
            this.PayStatus = EnumHelper.GetDescription(status);
            this.PayCardType = payCardType;
            this.PayMethod = payMethod?.Value;
            this.OrderId = orderId;
        }
    }

    /// <summary>
    /// 注册
    /// </summary>
    public class Signup : NetBase
    {
        public string Account { get; protected set; }
        public string Invite { get; protected set; }

        /// <summary>
        /// Passes a null UID, so signup records carry no user ID, only the account and invite code.
        /// </summary>
        public Signup(int Code, string Message, string Account, string Invite)
            : base(Code, Message, null)
        {
            this.Account = Account;
            this.Invite = Invite;
        }
    }
    
  
}
