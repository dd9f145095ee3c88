/*
 * Base class for signed HTTP requests to one server. A subclass sets Path and Method, may override
 * GetParameterData and ProcessData, and then calls Fire. Fire joins ServerAddress and Path, sends
 * a GET or POST and, for JSON replies, reads code, msg and data, passing data to ProcessData.
 * Before sending, AdditionHeader gets a server timestamp and, if no Token is held, an access
 * token, then writes an MD5 signature into the X-AUTHORIZATION header. Transport failures are
 * logged instead of thrown, and Get and Post then return a small JSON body whose only field is a
 * data error string.
 */
namespace briredor.BLL.NetService
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Reflection;
  using System.Text;
  using briredor.Extension;
  using briredor.Tools;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;

  public abstract class NetBase
  {
    /// <summary>
    /// Every instance starts as a signed, form-encoded GET, and Snippets.SetCertificatePolicy runs
    /// on each construction.
    /// </summary>
    public NetBase()
    {
      Snippets.SetCertificatePolicy();
      Code = new NetCode();
      Method = "GET";
      ContentType = "application/x-www-form-urlencoded";
      IsWithHeader = true;
    }
    /// <summary>
    /// Timeout in milliseconds for Get and Post; 20000 is 20 seconds.
    /// </summary>
    public int RequestTimeOut { get; set; } = 20000;
    /// <summary>
    /// When false, Fire stores the raw body in Data and skips JSON parsing, so Code, Message and
    /// ProcessData are left untouched.
    /// </summary>
    public bool IsJSONResult = true;

    protected string Path { get; set; }
    protected string Method { get; set; }
    protected string ContentType { get; set; }
    protected bool IsWithHeader { get; set; }
    /// <summary>
    /// Reused across calls: GetTokenInfo asks for a new token only while this is null, so a
    /// subclass that presets it skips that request.
    /// </summary>
    public TokenInfo Token { get; protected set; }
    public HttpStatusCode HttpStatusCode { get; set; } = HttpStatusCode.OK;
    public NetCode Code { get; set; }
    /// <summary>
    /// Set from a caught WebException in Get or Post, or copied from the token request in
    /// AdditionHeader.
    /// </summary>
    public WebExceptionStatus WebExceptionStatusCode { get; set; }

    /// <summary>
    /// Raw body of the last Fire that got a non-empty reply; an empty reply leaves the old value in
    /// place.
    /// </summary>
    public string Data = string.Empty;

    public string Message { get; protected set; }

    /// <summary>
    /// Passed to every NetCode that Fire builds; when false, that NetCode does not log out on
    /// InvalidLogin.
    /// </summary>
    public bool DefaultProcess { get; set; } = true;
    public bool IsPutUIMessage { get; set; } = true;

    /// <summary>
    /// The account and game server every request goes to.
    /// </summary>
    public static string ServerAddress { get; set; } = "https://api.service.example";
    /// <summary>
    /// Subclasses override this when Path already holds an absolute URL.
    /// </summary>
    public virtual string GetFullPath()
    {
      return ServerAddress + Path;
    }
    public static Dictionary<string, Dictionary<string, bool>> DnsHost { get; set; } = new Dictionary<string, Dictionary<string, bool>>();
    private static bool IsSuperLog { get; set; } = false;
    private object locker = new object();
    /// <summary>
    /// Builds five name/value pairs in a fixed order and returns CreateMD5 of the string that
    /// JointString makes from them with &amp; and =. The server must build the same string, so the
    /// names and order must stay as they are. The super log writes every pair except the last,
    /// which keeps secret_key out of the log.
    /// </summary>
    public static string GenerateSignature(string url, string data, string method, string timestamp, string secretKey)
    {
      List<briredor.Extension.Tuple<string, string>> source = new List<briredor.Extension.Tuple<string, string>>();
      source.Add(briredor.Extension.Tuple.Create("REQUEST_URI", url));
      source.Add(briredor.Extension.Tuple.Create("content", data));
      source.Add(briredor.Extension.Tuple.Create("request_method", method));
      source.Add(briredor.Extension.Tuple.Create("timestamp", timestamp));
      source.Add(briredor.Extension.Tuple.Create("secret_key", secretKey));
      if (IsSuperLog)
      {
        briredor.Tools.LogHepler.WriteLog("o_string:" + source.GetRange(0, source.Count - 1).JointString(false, "&", "="), "log\\httplog.log", LogLevel.Debug, 5242880L);
      }
      return Snippets.CreateMD5(source.JointString(false, "&", "="));
    }
    public static void SetHttpDns(bool httpdns = false)
    {

    }
    /// <summary>
    /// Static, so one call turns signature logging on or off for every instance.
    /// </summary>
    public static void SetSuperLog(bool superlog)
    {
      IsSuperLog = superlog;
    }
    private string GetDnsIP(string host)
    {
      string ret = string.Empty;
      try
      {
        if (!DnsHost.Any(x => x.Key == host))
        {
          NetDns netDns = new NetDns(host);
          netDns.Fire();
          if (netDns.Ips != null && netDns.Ips.Any())
          {
            string ip = netDns.Ips.FirstOrDefault();
            if (httpdnsdetection(ip, host))
            {
              Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
              dictionary.Add(ip, true);
              lock (locker)
              {
                if (!DnsHost.ContainsKey(host))
                  DnsHost.Add(host, dictionary);
              }
              ret = ip;
            }
            else
            {
              Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
              dictionary.Add(ip, false);
              DnsHost.Add(host, dictionary);
            }
          }
        }
        else
        {
          KeyValuePair<string, Dictionary<string, bool>> keyValuePair = DnsHost.FirstOrDefault(x => x.Key == host);
          if (keyValuePair.Key != null)
            ret = keyValuePair.Value.FirstOrDefault().Key;
        }
      }
      catch (Exception ex)
      {
        ErrorHelper.ErrorPutting(ex, "GetDnsIP ERROR", GlobalErrorType.warning, false);
      }
      return ret;
    }
    private bool httpdnsdetection(string ip, string domain)
    {
      bool isok = false;
      try
      {
        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(domain == "api.service.example" ? "https://" + ip + "/site/alive" : "https://" + ip + "/tracelog");
        httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        FieldInfo field = httpWebRequest.GetType().GetField("_HttpRequestHeaders", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField);
        CusteredHeaderCollection customCollection = new CusteredHeaderCollection(domain == "api.service.example" ? "api.service.example" : "log.service.example");
        field.SetValue(httpWebRequest, customCollection);
        httpWebRequest.Method = "GET";
        httpWebRequest.Timeout = 5000;
        using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
        {
          if (httpWebResponse.StatusCode == HttpStatusCode.OK)
            return isok = true;
          return false;
        }
      }
      catch (Exception ex)
      {
        ErrorHelper.ErrorPutting(ex, "Parse Failure:" + domain, GlobalErrorType.error);
        return isok;
      }
    }
    /// <summary>
    /// Only GET and POST are sent. Any other Method leaves content null, and Fire returns with
    /// Data, Code and Message unchanged.
    /// </summary>
    public virtual void Fire()
    {
      string content = null;
      string path = GetFullPath();
      string method = Method;
      if (method != null)
      {
        switch (method)
        {
          case "GET":
            content = Get(path);
            break;
          case "POST":
            content = Post(path);
            break;
        }
      }
      if (string.IsNullOrEmpty(content))
            return;
      this.Data = content;
      if (!this.IsJSONResult)
        return;
      try
      {
        // The error body from Get or Post also parses. It has no code or msg, so Code is built
        // from the int.MaxValue default and Message becomes empty.
        JToken tmpdata = JToken.Parse(content);
        // The NetCode constructor runs PostProcess, so an InvalidLogin reply can trigger the
        // logout hook here unless DefaultProcess is false.
        this.Code = new NetCode(NetCode.ToNetCodeValue(tmpdata.GetJSONValue("code", int.MaxValue)), this.DefaultProcess, path);
        this.Message = tmpdata.GetJSONValue("msg", string.Empty);
        // Logs the URL and the unencoded parameters when the server rejects the signature.
        if (this.Code.Value == NetCodeValue.InvalidVerification)
          ErrorHelper.ErrorPutting(new Exception("auth failed uri" + path + " data:" + this.GetParameterData(false)), "auth failed", GlobalErrorType.warning);
        // ProcessData receives null when the reply has no data element, and the error body passes
        // in its error string.
        this.ProcessData(tmpdata.GetJSONValue<JToken>("data", null));
      }
      catch (JsonReaderException ex)
      {
        // Only malformed JSON is caught here, so exceptions thrown from ProcessData reach the
        // caller of Fire.
        ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
      }
    }
    /// <summary>
    /// Returns false only when signing is on and no token could be obtained, and Get and Post turn
    /// that into an exception. When IsWithHeader is false, neither the header nor the User-Agent is
    /// set.
    /// </summary>
    protected bool AdditionHeader(ref HttpWebRequest request)
    {
      if(this.IsWithHeader)
      {
        // A separate NetTimestamp request is made on every signed call to get the timestamp that
        // goes into the signature.
        NetTimestamp netTimestamp = new NetTimestamp();
        netTimestamp.Fire();
        WebExceptionStatus webstatus = WebExceptionStatus.Success;
        HttpStatusCode httpstatus = HttpStatusCode.OK;
        // The token request's status is copied into this object, so a caller can see why signing
        // failed.
        this.Token = this.GetTokenInfo(ref webstatus, ref httpstatus);
        this.WebExceptionStatusCode = webstatus;
        this.HttpStatusCode = httpstatus;
        if(this.Token == null)
              return false;
        string timestamp = netTimestamp.Timestamp;
        // The signature covers Path rather than the full URL and uses the unencoded parameter
        // string, while AdditionRequest sends the encoded one.
        string signature = GenerateSignature(this.Path, this.GetParameterData(false), this.Method, timestamp, this.Token.Secret);
        string authorization = new List<briredor.Extension.Tuple<string, string>>()
        {
          briredor.Extension.Tuple.Create("access_token", this.Token.Access),
          briredor.Extension.Tuple.Create("timestamp", timestamp),
          briredor.Extension.Tuple.Create("signature", signature)
        }.JointString(false, ";", "=");
        request.Headers["X-AUTHORIZATION"] = authorization;
      request.UserAgent = "type:" + Snippets.GetClinetType() + ";ver:" + Snippets.GetVersion();
      }
      return true;
    }
    /// <summary>
    /// Requests a token only when none is held. A held token is returned as is, and the ref
    /// statuses keep the caller's values. If the token reply code is not Ok, Token stays null.
    /// </summary>
    protected TokenInfo GetTokenInfo(ref WebExceptionStatus webstatus, ref HttpStatusCode httpstatus)
    {
      if(this.Token == null)
      {
        NetAccessToken netAccessToken = new NetAccessToken();
        netAccessToken.Fire();
        if(netAccessToken.Code.Value == NetCodeValue.Ok)
          this.Token = netAccessToken.Token;
        LogHepler.WriteLog("token is null url" + this.GetFullPath() + " get token " + (this.Token != null ? "ok" : "null"), "log\\httplog.log", LogLevel.Debug, 5242880L);
        webstatus = netAccessToken.WebExceptionStatusCode;
        httpstatus = netAccessToken.HttpStatusCode;
      }
      return this.Token;
    }
    /// <summary>
    /// Hook for subclasses that receives the reply's data element, which may be null.
    /// </summary>
    protected virtual void ProcessData(JToken token)
    {
    }
    /// <summary>
    /// Subclasses return their parameters here. Fire, the logs and the signature pass false, and
    /// the POST body passes true.
    /// </summary>
    public virtual string GetParameterData(bool urlEncode = false)
    {
      return string.Empty;
    }
    /// <summary>
    /// Writes the encoded parameters as the UTF-8 body with ContentType, and sets neither when
    /// there are none. It must run after the headers are set, because HttpWebRequest does not allow
    /// header changes once the request stream is open.
    /// </summary>
    protected virtual void AdditionRequest(ref HttpWebRequest request)
    {
      string parameterData = this.GetParameterData(true);
      if(string.IsNullOrEmpty(parameterData))
            return;
      request.ContentType = this.ContentType;
      byte[] bytes = Encoding.UTF8.GetBytes(parameterData);
      using(Stream requestStream = request.GetRequestStream())
      {
        requestStream.Write(bytes, 0, bytes.Length);
      }
    }
    /// <summary>
    /// Returns the response text, or on any failure a JSON object holding a data error string, so
    /// the result is never null.
    /// </summary>
    private string Get(string uri)
    {
      try
      {
        HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(uri);
        httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        httpWebRequest.Method = this.Method;
        httpWebRequest.Timeout = this.RequestTimeOut;
        if(!this.AdditionHeader(ref httpWebRequest))
          throw new Exception("additionHeader is error");
        // Timing starts just before GetResponse and stops once the reader is open, so it leaves
        // out signing and the reading of the body.
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();
        using(HttpWebResponse httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse())
        {
          using(Stream responseStream = httpWebResponse.GetResponseStream())
          {
            using(StreamReader streamReader = new StreamReader(responseStream))
            {
              stopwatch.Stop();
              TimeSpan elapsed = stopwatch.Elapsed;
              LogHepler.WriteLog(string.Format("acction:get path:{0} timespan: {1}", this.GetFullPath(), elapsed.TotalMilliseconds), "log\\httplog.log", LogLevel.Debug, 5242880L);
              // HttpStatusCode is recorded only on success. Error statuses make GetResponse throw
              // WebException, and the value then stays as before.
              this.HttpStatusCode = httpWebResponse.StatusCode;
              return streamReader.ReadToEnd();
            }
          }
        }
      }
      catch(WebException ex)
      {
        if(ex.Status == WebExceptionStatus.Timeout)
        {

          if(this.IsPutUIMessage)
            ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
          else
            ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
        }
        else
        {
          ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, false);
        }
        // Lets callers tell a timeout or protocol error apart from a server reply.
        this.WebExceptionStatusCode = ex.Status;
      }
      catch(Exception ex)
      {
        // Also catches the exception thrown when AdditionHeader fails.
        ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
      }
      JObject jobject = new JObject();
      jobject.Add("data", "error:request failed");
      return jobject.ToString();
    }
    /// <summary>
    /// Same flow as Get, except that AdditionRequest writes the body after signing and the logs
    /// name the URI.
    /// </summary>
    private string Post(string uri)
    {
      try
      {
        HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(uri);
        httpWebRequest.Timeout = this.RequestTimeOut;
        httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        httpWebRequest.Method = this.Method;
        if(!this.AdditionHeader(ref httpWebRequest))
          throw new Exception("additionHeader is error");
        // The body is written only after AdditionHeader has set the headers.
        this.AdditionRequest(ref httpWebRequest);
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();
        using(HttpWebResponse httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse())
        {
          using(Stream responseStream = httpWebResponse.GetResponseStream())
          {
            using(StreamReader streamReader = new StreamReader(responseStream))
            {
              stopwatch.Stop();
              TimeSpan elapsed = stopwatch.Elapsed;
              LogHepler.WriteLog(string.Format("acction:post path:{0} timespan: {1}", this.GetFullPath(), elapsed.TotalMilliseconds), "log\\httplog.log", LogLevel.Debug, 5242880L);
              this.HttpStatusCode = httpWebResponse.StatusCode;
              return streamReader.ReadToEnd();
            }
          }
        }
      }
      catch(WebException ex)
      {
        if(ex.Status == WebExceptionStatus.Timeout)
        {

          if(this.IsPutUIMessage)
            ErrorHelper.ErrorPutting(ex, "url:" + uri, GlobalErrorType.warning);
          else
            ErrorHelper.ErrorPutting(ex, "url:" + uri, GlobalErrorType.warning);
        }
        else
        {
          ErrorHelper.ErrorPutting(ex, "url:" + uri, GlobalErrorType.warning, false);
        }
        this.WebExceptionStatusCode = ex.Status;
      }
      catch(Exception ex)
      {
        ErrorHelper.ErrorPutting(ex, "url:" + uri, GlobalErrorType.warning);
      }
      JObject jobject = new JObject();
      jobject.Add("data", "error:request failed");
      return jobject.ToString();
    }
  }
}
