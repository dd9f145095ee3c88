using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using briredor.Tools;
using Microsoft.Win32;

namespace norlelio.BLL.AcceleService
{
    /// <summary>
    /// The site proxy: runs the local shadowsocks program (kkproxy) towards the configured server,
    /// serves the PAC script built from the site rules over http on 127.0.0.1 and points the
    /// system proxy at it. Stop ends the program and the serving and clears the system proxy.
    /// </summary>
    public class SocksRuntimeDeploy
    {
        public delegate void DomainVisit(string domain);

        /// <summary>
        /// A host the proxy connected to, read from its output.
        /// </summary>
        public static event DomainVisit DomainVisitEvent;

        private SocksConfig config;
        private Process instance;

        /// <summary>
        /// Serves the PAC script from Initialize to Stop at the configuration's pacUrl.
        /// </summary>
        private HttpListener pacServer;

        /// <summary>
        /// Keeps the configuration, serves its PAC script and prepares the proxy process for the
        /// selected server.
        /// </summary>
        public void Initialize(SocksConfig socksConfig)
        {
            Stop();
            config = socksConfig;
            var server = config.config.configs[config.config.index];
            byte[] pac = Encoding.UTF8.GetBytes(BuildPac());
            // The port after the proxy's own, or the next free one.
            string prefix = $"http://127.0.0.1:{Snippets.GetPort(config.config.localPort + 1)}/";
            HttpListener listener = pacServer = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            config.config.pacUrl = prefix + "pac.txt";
            listener.BeginGetContext(request => ServePac(listener, pac, request), null);

            instance = Snippets.GetProcess();
            instance.StartInfo.FileName = $"wfp\\runtime\\{(Snippets.Is64BitOS() ? "x64" : "x86")}\\kkproxy.exe";
            instance.StartInfo.Arguments = string.Format("-s {0} -p {1} -b 127.0.0.1 -l {2} -m {3} -k \"{4}\" -u{5}",
                server.server, server.server_port, config.config.localPort, server.method, server.password, config.islog ? " -v" : "");
        }

        /// <summary>
        /// Reads the proxy's output: each "connect to host:port" line is a visited domain.
        /// </summary>
        public void TcpRelayChangedRegister()
        {
            instance.OutputDataReceived += OnOutputDataReceived;
            instance.ErrorDataReceived += OnOutputDataReceived;
        }

        /// <summary>
        /// Starts the proxy and sets the system proxy to the PAC address. Throws when the proxy
        /// program is missing.
        /// </summary>
        public void Start()
        {
            instance.Start();
            instance.BeginOutputReadLine();
            instance.BeginErrorReadLine();
            if (config.config.enabled)
            {
                RegistryKey registry = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
                registry.SetValue("ProxyEnable", 0);
                registry.SetValue("AutoConfigURL", config.config.pacUrl);
                ShadowsockServiceHelper.InternetSetOption(IntPtr.Zero, ShadowsockServiceHelper.INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                ShadowsockServiceHelper.InternetSetOption(IntPtr.Zero, ShadowsockServiceHelper.INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
            }
        }

        public void Stop()
        {
            try
            {
                if (instance != null)
                {
                    instance.OutputDataReceived -= OnOutputDataReceived;
                    instance.ErrorDataReceived -= OnOutputDataReceived;
                    if (!instance.HasExited)
                        instance.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // The process was never started.
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, "SocksRuntimeDeploy.Stop");
            }
            pacServer?.Close();
            pacServer = null;
            if (config != null && config.config.enabled)
                ShadowsockServiceHelper.ClosedProxy();
        }

        /// <summary>
        /// Answers a request with the PAC script and waits for the next, until Stop closes the
        /// listener.
        /// </summary>
        private static void ServePac(HttpListener listener, byte[] pac, IAsyncResult request)
        {
            try
            {
                HttpListenerContext context = listener.EndGetContext(request);
                listener.BeginGetContext(next => ServePac(listener, pac, next), null);
                context.Response.ContentType = "application/x-ns-proxy-autoconfig";
                context.Response.OutputStream.Write(pac, 0, pac.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // Stop closed the listener, or the caller left before the answer.
            }
        }

        private void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data))
                return;
            int at = e.Data.IndexOf("connect to ", StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
            {
                string host = e.Data.Substring(at + "connect to ".Length).Trim();
                int colon = host.LastIndexOf(':');
                DomainVisitEvent?.Invoke(colon > 0 ? host.Substring(0, colon) : host);
            }
        }

        /// <summary>
        /// The PAC script: "@@" rules go direct, the other rules through the proxy; in global or
        /// go-back mode every host not on the white list goes through the proxy.
        /// </summary>
        private string BuildPac()
        {
            string proxy = $"SOCKS5 127.0.0.1:{config.config.localPort}; SOCKS 127.0.0.1:{config.config.localPort}; DIRECT";
            string rules = string.Join(",", config.pacbuilder?._userrules ?? new string[0]);
            bool all = config.config.global || config.isgoback;
            return new StringBuilder()
                .AppendLine($"var proxy = \"{proxy}\";")
                .AppendLine($"var rules = [{rules}];")
                .AppendLine($"var all = {(all ? "true" : "false")};")
                .AppendLine("function hit(rule, host) {")
                .AppendLine("  var d = rule.replace(/^@@/, '').replace(/^\\|\\|?/, '').replace(/^\\./, '');")
                .AppendLine("  return host == d || host.substr(host.length - d.length - 1) == '.' + d;")
                .AppendLine("}")
                .AppendLine("function FindProxyForURL(url, host) {")
                .AppendLine("  for (var i = 0; i < rules.length; i++) if (rules[i].indexOf('@@') == 0 && hit(rules[i], host)) return 'DIRECT';")
                .AppendLine("  if (all) return proxy;")
                .AppendLine("  for (var j = 0; j < rules.length; j++) if (rules[j].indexOf('@@') != 0 && hit(rules[j], host)) return proxy;")
                .AppendLine("  return 'DIRECT';")
                .AppendLine("}")
                .ToString();
        }
    }
}
