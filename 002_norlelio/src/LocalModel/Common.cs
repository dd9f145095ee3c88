/*
 * Plain data and view-model types for the client's pages: game, filter, device, order, task and
 * node records. PayCardModel, UserInterestsInfo and LocalPageMode derive from MvvmLight's
 * ObservableObject, and their setters go through Set so WPF bindings receive PropertyChanged.
 * PipValusModel's JsonProperty attributes fix the snake_case key names that Newtonsoft.Json uses
 * for it. PayCardModel.TagImageSource is the only member with logic: it loads the Icon image from
 * the advimage folder and builds the bitmap on the UI thread.
 */
using System;
using System.Collections.Generic;
using LiveCharts.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using System.Windows.Shapes;
using briredor.Tools;
using briredor.BLL.Model;
using briredor.NetService;
using briredor.BLL.Mode;
using System.Collections.ObjectModel;
using briredor.Log;
using briredor.Model;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace norlelio.LocalModel
{
    /// <summary>
    /// Pairs a GameInfo with a separate Server, ID and Name; nothing here keeps these in step with
    /// GameInfo, so callers set each one.
    /// </summary>
    public class LocalAggregateGameInfo
    {
        public GameInfo GameInfo { get; set; }

        public string Server { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 游戏代表性标签 主要为智能加速
        /// </summary>
        public bool Tag { get; set; }
    }
    /// <summary>
    /// FilterData is typed object, so MsgType is the only thing this class carries that tells what
    /// kind of data it holds.
    /// </summary>
    public class LocalCustomFilter
    {
        public LocalCustomElemType MsgType { get; set; }
        public Object FilterData { get; set; }
    }
    /// <summary>
    /// 输入网关过滤实体
    /// </summary>
    public class LocalCustomElem
    {
        public LocalCustomElemType ElemType { get; set; }
        public string ElemData { get; set; }
    }
    /// <summary>
    /// 麦克风设备实体
    /// </summary>
    public class MicDevice
    {
        /// <summary>
        /// Mic名称
        /// </summary>
        public string MicName { get; set; }
        /// <summary>
        /// 系统标识符
        /// </summary>
        public string Pid { get; set; }
    }
    /// <summary>
    /// 购买卡密实体
    /// </summary>
    public class PayCardModel : ObservableObject
    {
        /// <summary>
        /// The backing fields below are written only through Set in their setters; assigning a
        /// field directly stores the value without raising PropertyChanged.
        /// </summary>
        private string _Day;

        public string Day
        {
            get { return _Day; }
            // MvvmLight's Set stores the value and raises PropertyChanged for Day only when the
            // new value differs from the old one; every property of this class except Icon and
            // TagImageSource follows this pattern.
            set { Set(() => Day, ref _Day, value); }
        }

        private string _Minutes;

        public string Minutes
        {
            get { return _Minutes; }
            set { Set(() => Minutes, ref _Minutes, value); }
        }
        private string _Note;

        public string Note
        {
            get { return _Note; }
            set { Set(() => Note, ref _Note, value); }
        }
        private string _Months;

        public string Months
        {
            get { return _Months; }
            set { Set(() => Months, ref _Months, value); }
        }
        /// <summary>
        /// Price, Origin_Price, Mantissa and DisplayPrice are separate strings; nothing in this
        /// class derives DisplayPrice from the others.
        /// </summary>
        private string _Price;

        public string Price
        {
            get { return _Price; }
            set { Set(() => Price, ref _Price, value); }
        }
        private string _High_Vip_Days;

        public string High_Vip_Days
        {
            get { return _High_Vip_Days; }
            set { Set(() => High_Vip_Days, ref _High_Vip_Days, value); }
        }
        private string _Origin_Price;

        public string Origin_Price
        {
            get { return _Origin_Price; }
            set { Set(() => Origin_Price, ref _Origin_Price, value); }
        }


        private string _Mantissa;

        public string Mantissa
        {
            get { return _Mantissa; }
            set { Set(() => Mantissa, ref _Mantissa, value); }
        }
        private string _DisplayPrice;

        public string DisplayPrice
        {
            get
            {
                return _DisplayPrice;
            }
            set { Set(() => DisplayPrice, ref _DisplayPrice, value); }
        }
        /// <summary>
        /// Replacing the list raises PropertyChanged, but adding or removing items in the existing
        /// list does not, because List&lt;string&gt; raises no change events.
        /// </summary>
        private List<string> _PayActivityTag;

        public List<string> PayActivityTag
        {
            get { return _PayActivityTag; }
            set { Set(() => PayActivityTag, ref _PayActivityTag, value); }
        }
        /// <summary>
        /// 大图标
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Hidden from the debugger's variable windows, so inspecting a PayCardModel does not run
        /// this getter. The getter reads a stream and calls into the UI dispatcher on every read,
        /// and it caches nothing.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public ImageSource TagImageSource
        {
            get
            {
                BitmapImage bi = null;
                try
                {
                    // Path.Combine with a single argument returns it unchanged, so the folder
                    // passed on is just the relative path advimage.
                    string bgFilePath = System.IO.Path.Combine("advimage");
                    // When no stream comes back, decoding is skipped and the getter returns null.
                    var imageStream = Snippets.GetImageStream(bgFilePath, Icon, "");
                    if (imageStream != null)
                        App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // Dispatcher.Invoke runs this delegate on the UI thread and blocks
                            // until it finishes, so bi is already assigned by the return below.
                            // The BitmapImage is therefore created on, and owned by, the UI
                            // thread's dispatcher.
                            bi = Snippets.GetImageFromStream(imageStream);
                        }));
                    return bi;

                }
                catch
                {
                    // Any exception from loading or decoding is swallowed. The getter then returns
                    // whatever bi holds, which is null unless the failure came after the bitmap
                    // was built.
                    return bi;
                }
            }
        }
        /// <summary>
        /// 支持标志
        /// </summary>
        private string _Time_limit;

        public string Time_Limit
        {
            get { return _Time_limit; }
            set { Set(() => Time_Limit, ref _Time_limit, value); }
        }
    }
    /// <summary>
    /// 支付支付实体
    /// </summary>
    public class PayOderDetailsModel
    {
        /// <summary>
        /// Flat order record with no change notification; as in PayCardModel, Price is kept as a
        /// string.
        /// </summary>
        public string OrderID { get; set; }
        public string Qrlink { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public long OrderTimestamp { get; set; }
        public string CardType { get; set; }
        public PayMethod PayType { get; set; }
        public string Price { get; set; }
    }
    /// <summary>
    /// 提供维户端实体通迅实体
    /// </summary>
    public class PipValusModel
    {
        /// <summary>
        /// 这个参数用于通迅，所以不要改
        /// </summary>
        public PipStatus Status { get; set; }
        /// <summary>
        /// Status, AccType, Address, TcpPort and ProcessNames have no JsonProperty, so
        /// Newtonsoft.Json writes and reads them under their C# names. Renaming one of them changes
        /// the message key, while the attributed properties below keep their keys when renamed.
        /// ProcessNames and Limit_ProcessNames are single strings, unlike the List&lt;string&gt;
        /// process lists in AccStrategy.
        /// </summary>
        public NetModeType AccType { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 端口
        /// </summary>
        public int TcpPort { get; set; }
        /// <summary>
        /// 进程名称
        /// </summary>
        public string ProcessNames { get; set; }
        /// <summary>
        /// 带变量，兼容旧版本
        /// </summary>
        [JsonProperty(PropertyName = "dns")]
        public string Dns { get; set; }
        /// <summary>
        /// DNS服务器
        /// </summary>
        [JsonProperty(PropertyName = "dns_server")]
        public string DnsServer { get; set; }
        /// <summary>
        /// 限速进程
        /// </summary>
        [JsonProperty(PropertyName = "limit_processnames")]
        public string Limit_ProcessNames { get; set; }
        /// <summary>
        /// 限速速度
        /// </summary>
        [JsonProperty(PropertyName = "limit_speed")]
        public int Limit_Speed { get; set; }
        /// <summary>
        /// 网关
        /// </summary>
        [JsonProperty(PropertyName = "default_gateway")]
        public string Default_Gateway { get; set; }
        /// <summary>
        /// 是否转发DNS
        /// </summary>
        [JsonProperty(PropertyName = "bypass_dns")]
        public bool ByPassDns { get; set; }
        /// <summary>
        /// 打开ICMP
        /// </summary>
        [JsonProperty(PropertyName = "open_icmp")]
        public bool OpenICMP { get; set; }
        /// <summary>
        /// 客户本地绑定代理地址
        /// </summary>
        [JsonProperty(PropertyName = "ingress_address")]
        public string Ingress_Address { get; set; }
        /// <summary>
        /// ICMP嗅探的目标地址
        /// </summary>
        [JsonProperty(PropertyName = "icmp_address")]
        public string ICMP_Address { get; set; }
        /// <summary>
        /// 网关流量过来 网关包含的IP地址
        /// </summary>
        [JsonProperty(PropertyName = "filte_address")]
        public string Filter_Address { get; set; }
        /// <summary>
        /// 加速服务出口虚拟局域网增强
        /// </summary>
        [JsonProperty(PropertyName = "local_address")]
        public string Local_Address { get; set; }
        /// <summary>
        /// 是否开启IPv6流量加速
        /// </summary>
        [JsonProperty(PropertyName = "enable_ipv6")]
        public bool Enable_Ipv6 { get; set; }

    }
    /// <summary>
    /// 网站盾牌实体
    /// </summary>
    public class SiteEntity
    {
        /// <summary>
        /// 站点名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// 区分TCP，UDP
        /// </summary>
        public SiteType SiteType { get; set; }
    }
    /// <summary>
    /// 扬声器设备实体
    /// </summary>
    public class SpeakerDevice
    {
        public string SpeakerName { get; set; }
        public string Pid { get; set; }
    }

    /// <summary>
    /// 用户加速资讯图标
    /// </summary>
    public class UserInterestsInfo : ObservableObject
    {
        /// <summary>
        /// Each setter goes through Set, so bound icon, title and description text updates only
        /// when a value actually changes.
        /// </summary>
        private string _Icon;

        public string Icon
        {
            get { return _Icon; }
            set { Set(() => Icon, ref _Icon, value); }
        }
        private string _Title;

        public string Title
        {
            get { return _Title; }
            set { Set(() => Title, ref _Title, value); }
        }
        private string _TitleDes;

        public string TitleDes
        {
            get { return _TitleDes; }
            set { Set(() => TitleDes, ref _TitleDes, value); }
        }
    }
    /// <summary>
    /// 用户任务详情实体
    /// </summary>
    public class UserTaskInfo
    {
        /// <summary>
        /// Labels and tasks are held as two independent lists, and this class keeps no link between
        /// them; UserTaskLabelInfoBinding is the type that pairs one label with a task list.
        /// </summary>
        public List<TaskLabel> TaskLabels { get; set; }
        public List<TaskInfo> Tasks { get; set; }
    }
    public class UserTaskLabelInfoBinding
    {
        public TaskLabel TaskLabel { get; set; }
        public List<TaskInfo> Tasks { get; set; }
    }


    /// <summary>
    /// 游戏节点IP 延时丢包参数
    /// </summary>
    public class LoaclGameNode
    {
        /// <summary>
        /// CN2 线路 乌克兰
        /// </summary>
        public string NodeName { get; set; }
        /// <summary>
        /// 延时
        /// </summary>
        public string Delay { get; set; }
        /// <summary>
        /// 丢包率
        /// </summary>
        public string LossRate { get; set; }
        /// <summary>
        /// IP地址
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 加速模式
        /// </summary>
        public string Mode { get; set; }
        /// <summary>
        /// 地区名称
        /// </summary>
        public string AreaName { get; set; }
        /// <summary>
        /// Delay and LossRate are strings, so they are kept as given rather than as numbers.
        /// </summary>
        public GameInfo GameInfo { get; set; }
    }
    /// <summary>
    /// 本地游戏Notify状态counnt
    /// </summary>
    public class LocalPageMode: ObservableObject
    {
        /// <summary>
        /// Starts as an empty collection, so a binding sees an empty list rather than null before
        /// anything is assigned. Adding or removing games raises the collection's own change
        /// events, while replacing the whole collection through the setter raises PropertyChanged.
        /// </summary>
        private ObservableCollection<GameInfo> _CurrentPageSource = new ObservableCollection<GameInfo>();

        public ObservableCollection<GameInfo> CurrentPageSource
        {
            get
            {
                return _CurrentPageSource;
            }
            set
            {
                Set(() => CurrentPageSource, ref _CurrentPageSource, value);
            }
        }
    }
}
