using System;

namespace briredor.Model
{
    /// <summary>
    /// Without JSON attributes, Json.NET uses these lowercase names as keys.
    /// </summary>
    [Serializable]
    public class KKEyesOptions
    {
        /// <summary>
        /// 生成的配置文件要包含的服务器连接名
        /// </summary>
        public string server { get; set; }
        /// <summary>
        /// 配置文件中默认网关
        /// </summary>
        public string defaultgateway { get; set; }
        /// <summary>
        /// 一般指加速器模式的服务端口
        /// </summary>
        public int server_port { get; set; }
        /// <summary>
        /// 超时时间，生成配置文件填写值的最终结果为：eth = timeout(timeout>0 ? timeout : 此值)
        /// </summary>
        public int timeout { get; set; } = 1000;
        /// <summary>
        /// Initializers give timeout 1000, log_mode 2 and kk_count 4 whenever an instance is
        /// created, including by a deserializer that then finds no value for them. All other
        /// members start at 0, null or the enum default.
        /// </summary>
        public int log_mode { get; set; } = 2;
        /// <summary>
        /// 活动执行到内核驱动的次数，值越大，检测越精准，同时要求PC性能越强，会耗费CPU资源
        /// </summary>
        public int kk_count { get; set; } = 4;
        /// <summary>
        /// 用于确定是否不启动程序，数据方面需要等待
        /// </summary>
        public int time_space { get; set; }
        /// <summary>
        /// 上报的用户信息
        /// </summary>
        public string user_id { get; set; }
        /// <summary>
        /// 游戏ID
        /// </summary>
        public string gameid { get; set; }
        /// <summary>
        /// 配置文件中要求填写每个服务器对应的网关的设备名
        /// </summary>
        public string game_node { get; set; }
        /// <summary>
        /// 游戏服务器的检测端口，一般情况下都会不配置该项，而是在配置文件中编写配置项
        /// </summary>
        public int game_detection_port { get; set; }
        /// <summary>
        /// 游戏名
        /// </summary>
        public string gamename { get; set; }
        /// <summary>
        /// localudp端口
        /// </summary>
        public string localudp { get; set; }
        /// <summary>
        /// 窗口状态
        /// </summary>
        public OptionStatus optionStatus { get; set; }
    }
}
