/*
 * Holds plain data classes for the server list, upstream proxy settings and app configuration,
 * plus a PAC rule builder. SocksConfig bundles one configuration, one Pacbuilder and two flags.
 * Pacbuilder can load JS text from a file and stores rule arrays with each entry wrapped in double
 * quotes, unless the caller says they are already formatted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;

using Newtonsoft.Json;

namespace briredor.Tools
{
    #region Base

    public class Server
    {
        public string server;
        public int server_port;
        public string password;
        public string method;
        public string remarks;
    }
    
    public class ProxyConfig
    {
        /// <summary>
        /// proxyType takes one of these two values.
        /// </summary>
        public const int PROXY_SOCKS5 = 0;
        public const int PROXY_HTTP = 1;

        public bool useProxy;
        public int proxyType;
        public String proxyServer;
        public int proxyPort;

        /// <summary>
        /// Defaults leave the upstream proxy off, with an empty host and port 0.
        /// </summary>
        public ProxyConfig()
        {
            useProxy = false;
            proxyType = PROXY_SOCKS5;
            proxyServer = "";
            proxyPort = 0;
        }

    }

    public class SSConfiguration
    {
        public List<Server> configs;
        public string strategy;
        public int index;
        public bool global;
        public bool enabled;
        public bool shareOverLan;
        public bool isDefault;
        public int localPort;
        public string pacUrl;
        public string tempPath;
        public bool useOnlinePac;

        /// <summary>
        /// Initialized inline so a new configuration starts with a default proxy object instead of
        /// null.
        /// </summary>
        public ProxyConfig proxy = new ProxyConfig();
    }

	public class Pacbuilder
	{
		string JsStr;//JS字符串
		string[] _rules { set; get; }//线路规则数组
		public string[] _userrules { set; get; }//用户规则数组
		public string GoBackLocal { set; get; }//默认回调链接

		public bool IsGoBack { private set; get; }//是否回调本地

		string proxy = "var proxy = \"__PROXY__\";";
		/// <summary>
		/// Reads the file as UTF-8 only when it exists. For null or a missing path, JsStr stays
		/// null.
		/// </summary>
		public Pacbuilder(string fileJsStr = null)
		{
			if (System.IO.File.Exists(fileJsStr))
				JsStr = System.IO.File.ReadAllText(fileJsStr, Encoding.UTF8);
		}
		/// <summary>
		/// Chains with null, so JsStr is not loaded here. With isformat the arrays are stored as
		/// given. Otherwise each entry is quoted.
		/// </summary>
		public Pacbuilder(string[] rules, string[] userrules, bool isformat = false, bool goback = false)
			: this(null)
		{
			IsGoBack = goback;
			if (!isformat)
				SetRules(rules, userrules);
			else
			{
				_rules = rules;
				_userrules = userrules;
			}
		}

		/// <summary>
		/// File lines become user rules only, and line rules keep their current value. A missing
		/// file throws.
		/// </summary>
		public void SetRules(string path)
		{
			if (System.IO.File.Exists(path))
				SetRules(null, System.IO.File.ReadAllLines(path, Encoding.UTF8));
			else
				throw new Exception(path + "不存在"); ;
		}

		public void SetRules(string[] rules)
		{
			SetRules(rules, null);
		}

		/// <summary>
		/// A null argument leaves its matching array unchanged. Example: example.com is stored as
		/// "example.com".
		/// </summary>
		public void SetRules(string[] rules, string[] userrules)
		{
			if (rules != null)
			{
				var lst = new List<string>();
				foreach (var item in rules)
				{
					lst.Add("\"" + item + "\"");
				}
				_rules = lst.ToArray();
			}
			if (userrules != null)
			{
				var lst = new List<string>();
				foreach (var item in userrules)
				{
					lst.Add("\"" + item + "\"");
				}
				_userrules = lst.ToArray();
			}

		}
	}

    public class SocksConfig
    {
        public SSConfiguration config = null;
        public Pacbuilder pacbuilder = null;
        public bool islog = false;
        public bool isgoback = false;
    }


	#endregion
}
