/*
 * Runs an external helper executable and hands it one command per launch as an escaped JSON
 * argument. The constructor stores listen, proxy, key and log settings. Monitor, Addcallouts and
 * Delcallouts each pack those settings with a command name and pass the result to StartWFP.
 * StartWFP starts the helper and polls the shared State field, which OnOutputDataReceived moves
 * from Starting to Started or Stopped as the helper prints lines. A failed or slow start kills the
 * helper through Stop, and Dispose calls Stop as well.
 */
using briredor.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace norlelio.BLL.AcceleService
{
    /// <summary>
    /// wfp加速 帮助类
    /// </summary>
    public class WFPServer : IDisposable
    {
        /// <summary>
        /// Relative path, joined to the application base directory, of the log that records helper
        /// start failures and timeouts.
        /// </summary>
        static string netfilterlog = "log\\kkwfp.log";

        /// <summary>
        /// 非托管程序实例
        /// </summary>
        private Process Instance;
        /// <summary>
        /// 当前状态
        /// </summary>
        public State State;
        /// <summary>
        /// 数据通讯管道
        /// </summary>
        private NamedPipeServerStream pip;
        private IAsyncResult pipeServerAsync;

        private const string AesKey = "YOUR_AES_KEY";

        private const int PipeInBufferSize = 4096;
        private const int PipeOutBufferSize = 65535;

        private string ListenHost { get; set; }

        private int ListenPort { get; set; }

        private string ProxyHost { get; set; }

        private int ProxyUdpPort { get; set; }

        private int ProxyTcpPort { get; set; }

        private string SecretKey { get; set; }

        private string LogDir { get; set; }

        private string LogLevel { get; set; }

        private bool AppendStd { get; set; }

        private int SysLogLevel { get; set; }

        #region event

        private event EventHandler wfpclosed;
        public event EventHandler WFP_Closed
        {
            add { wfpclosed += value; }
            remove { wfpclosed -= value; }
        }

        private event EventHandler wfppipconnect;
        public event EventHandler WFP_PipConnect
        {
            add { wfppipconnect += value; }
            remove { wfppipconnect -= value; }
        }

        #endregion

        /// <summary>
        /// Only stores the settings; nothing is started until a command method calls StartWFP.
        /// </summary>
        public WFPServer(string listenhost, int listenport, string proxyhost, int proxyudpport, int proxytcpport,
           string secretkey = "abc@def", string logdir = "./log", string loglevel = "debug", bool appendstd = false, int sysloglevel = 0)
        {
            ListenHost = listenhost;
            ListenPort = listenport;
            ProxyHost = proxyhost;
            ProxyTcpPort = proxytcpport;
            ProxyUdpPort = proxyudpport;
            SecretKey = secretkey;
            LogDir = logdir;
            LogLevel = loglevel;
            AppendStd = appendstd;
            SysLogLevel = sysloglevel;
        }


        /// <summary>
        /// 监视APP进程
        /// </summary>
        /// <param name="apps">exe完整路径</param>
        /// <returns></returns>
        public bool Monitor(List<String> apps)
        {
            // The listen, proxy, key and log settings go into every command, so the helper always
            // gets the full configuration.
            var param = new
            {
                cmd = "monitor",
                //wfplocal listen  addr & port 
                listenhost = ListenHost,
                listenport = ListenPort,
                //wfpplus connect addr & port -> local/wfpproxy
                proxyhost = ProxyHost,
                tcpport = ProxyTcpPort,
                udpport = ProxyUdpPort,
                //wfpplus wfpproxy authc setting
                secretkey = SecretKey,
                //wfplocal log setting
                logdir = LogDir,
                loglevel = LogLevel,
                appendstd = AppendStd,
                sysloglevel = SysLogLevel,
                //array  need proxy app path
                apps
            };
            var arguments = JsonConvert.SerializeObject(param);
            // Escapes every quote so the JSON survives as one quoted command-line argument, e.g.
            // {"cmd":"monitor"} becomes {\"cmd\":\"monitor\"}, which Windows argument parsing
            // turns back into plain quotes.
            arguments = arguments.Replace("\"", "\\\"");

            return StartWFP(arguments);
        }

        /// <summary>  
        /// AES加密函数 加密模式ECB
        /// </summary>  
        /// <param name="str"></param>  
        /// <returns></returns>  
        private string strencrypt(string str)
        {
            byte[] dst = new byte[1024];

            // Passing dst[0] by ref lets the native function write directly into the managed
            // 1024-byte buffer.
            var i = ecb_aesencryptstr(AesKey, Encoding.Default.GetBytes(str), ref dst[0]);

            return Encoding.ASCII.GetString(dst, 0, dst.Length);
        }

        /// <summary>
        /// Resolved at the first call through the normal DLL search, so the library must sit where
        /// the process can find it.
        /// </summary>
        [DllImport("cryptosharp.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int ecb_aesencryptstr(string key, byte[] data, ref byte outdata);

        /// <summary>
        /// 卸载WFP Callouts
        /// </summary>
        /// <returns></returns>
        public bool Delcallouts()
        {
            // Same payload as Monitor apart from the command name, with a one-element apps list in
            // place of real paths.
            var param = new
            {
                cmd = "delcallouts",
                listenhost = ListenHost,
                listenport = ListenPort,
                proxyhost = ProxyHost,
                tcpport = ProxyTcpPort,
                udpport = ProxyUdpPort,
                secretkey = SecretKey,
                logdir = LogDir,
                loglevel = LogLevel,
                appendstd = AppendStd,
                sysloglevel = SysLogLevel,
                apps = new List<string> { "1" }
            };
            var arguments = JsonConvert.SerializeObject(param);
            arguments = arguments.Replace("\"", "\\\"");

            return StartWFP(arguments);
        }

        /// <summary>
        /// 安装WFP Callouts
        /// </summary>
        /// <returns></returns>
        public bool Addcallouts()
        {
            // Same payload as Delcallouts, but with the addcallouts command.
            var param = new
            {
                cmd = "addcallouts",
                listenhost = ListenHost,
                listenport = ListenPort,
                proxyhost = ProxyHost,
                tcpport = ProxyTcpPort,
                udpport = ProxyUdpPort,
                secretkey = SecretKey,
                logdir = LogDir,
                loglevel = LogLevel,
                appendstd = AppendStd,
                sysloglevel = SysLogLevel,
                apps = new List<string> { "1" }
            };
            var arguments = JsonConvert.SerializeObject(param);
            arguments = arguments.Replace("\"", "\\\"");
            return StartWFP(arguments);
        }

        /// <summary>
        /// 非托管程序阻塞启动
        /// </summary>
        /// <param name="arguments"></param>
        private bool StartWFP(string arguments)
        {
            try
            {
                // Wraps the already escaped JSON in outer quotes so the helper receives it as a
                // single argument.
                System.Text.StringBuilder str = new System.Text.StringBuilder();
                str.Append("\"");
                str.Append(arguments);
                str.Append("\"");
                var dir = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new Uri(dir);

                dir = uri.LocalPath;

                dir = System.IO.Path.GetDirectoryName(dir);
                Instance = Snippets.GetProcess();
                Instance.StartInfo.Verb = "runas";
                // Must be set before the helper starts, because the output handler only changes
                // State while it is Starting.
                State = State.Starting;
                Instance.OutputDataReceived += OnOutputDataReceived;
                Instance.ErrorDataReceived += OnOutputDataReceived;
                Instance.StartInfo.FileName = dir + @"\kkwfphelper.exe";

                var path = Environment.GetEnvironmentVariable("PATH");
                // Puts the crt subfolder in front of the inherited PATH so the helper finds
                // libraries there before any other copies.
                dir = System.IO.Path.Combine(dir, @"crt");
                path = dir + ";" + path;
                Instance.StartInfo.EnvironmentVariables["PATH"] = path;

                Instance.StartInfo.Arguments = str.ToString();
                Instance.Start();//异步开启
                Instance.BeginOutputReadLine();
                Instance.BeginErrorReadLine();

                //等待进程输出日志
                for (int i = 0; i < 1000; i++)
                {
                    // The loop polls 1000 times with a 10 ms sleep, so the helper has about 10
                    // seconds to report Started.
                    Thread.Sleep(10);
                    if (State == State.Started)
                    {
                        return true;
                    }
                    else if (State == State.Stopped)
                    {
                        LogHepler.WriteLog("kkwfphelper 进程启动失败", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                        // The helper is killed on failure and on timeout, so a false result leaves
                        // no helper running.
                        Stop();
                        return false;
                    }
                }
                LogHepler.WriteLog("kkwfphelper 进程启动超时", AppDomain.CurrentDomain.BaseDirectory + "\\" + netfilterlog);
                Stop();
                return false;
            }
            catch (Exception ex)
            {
                // Any exception during setup or launch is reported here and the method returns
                // false.
                ErrorHelper.ErrorPutting(ex, ex?.TargetSite?.Name);
            }
            return false;
        }

        public void Stop()
        {
            try
            {
                // Checking HasExited first avoids killing a helper that has already ended or was
                // never started.
                if (Instance != null && !Instance.HasExited)
                {
                    Instance.Kill();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name);
            }
        }

        public void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Empty lines are ignored; the null that ends a stream means the helper has gone. Only
            // the first deciding line counts; after Started or Stopped later output never changes
            // State.
            if (e.Data != string.Empty && State == State.Starting)
            {
                if (e.Data == null || Instance.HasExited)
                {
                    State = State.Stopped;
                }
                else if (e.Data.Contains("Started"))
                {
                    State = State.Started;
                }
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Makes repeated Dispose calls harmless; only the first one stops the helper.
        /// </summary>
        private bool disposedValue; // 要检测冗余调用

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Stop runs only on an explicit Dispose, not from the finalizer path.
                    Stop();
                }

                disposedValue = true;
            }
        }

        // 添加此代码以正确实现可处置模式。
        public void Dispose()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
