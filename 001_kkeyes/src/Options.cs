/*
 * Declares the command-line flags, parsed by the CommandLine library, from which Program builds
 * the probe settings in debug runs, when no pipe name is given. Each property maps a short and a
 * long flag, and int flags left unset keep the defaults shown here.
 */
using CommandLine;

namespace kk_eyes
{
    public class Options
    {
        [Option('s', "server", MetaValue = "ipadress", Required = false, HelpText = "服务器地址")]
        public string server { get; set; }

        [Option('p', "port", MetaValue = "port", Required = false, HelpText = "服务器端口")]
        public int server_port { get; set; }

        [Option('e', "pipname", MetaValue = "pipname", Required = false, HelpText = "管道名称")]
        public string pipname { get; set; }

        [Option('t', "time", MetaValue = "time_space", Required = false, HelpText = "反馈间隔")]
        public int time_space { get; set; } = 500;

        [Option('o', "timeout", MetaValue = "time_space", Required = false, HelpText = "探测超时时间")]
        public int timeout { get; set; } = 1000;

        /// <summary>
        /// Expected as ip:port, as the MetaValue shows; Program splits it on ':' and parses the
        /// second part as the local UDP port.
        /// </summary>
        [Option('b', "udplocal", MetaValue = "0.0.0.0:58871", Required = false, HelpText = "绑定UDP端口")]
        public string localudp { get; set; }

        [Option('d', "defaultgateway", MetaValue = "", Required = false, HelpText = "默认网关")]
        public string defaultgateway { get; set; }

        [Option('l', "log", MetaValue = "log_mode", Required = true, HelpText = "日志等级")]
        public int log_mode { get; set; } = 2;

        [Option('c', "postcount", MetaValue = "count", Required = false, HelpText = "探测包个数")]
        public int count { get; set; } = 4;
    }
}
