/*
 * Asks an HTTP DNS service for a host's IP addresses with an unsigned GET and stores them in Ips.
 * The constructor builds the whole query URL into Path, including host, timestamp and an MD5
 * signature, and GetFullPath returns it without the ServerAddress prefix. Fire here skips
 * NetBase's code and msg handling and passes the whole parsed reply to ProcessData.
 */
namespace briredor.BLL.NetService
{
  using System;
  using System.Net;
  using briredor.Tools;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  public class NetDns : NetBase
  {
    private int timestamp;
    private const string key = "YOUR_SECRET_KEY";
    public string AlCode { get; set; }
    public string Host { get; set; }
    public string[] Ips { get; set; }
    /// <summary>
    /// The HTTP DNS service asked for a host's addresses.
    /// </summary>
    public static string DnsServerAddress { get; set; } = "https://203.107.1.33";

    /// <summary>
    /// Reads ips from the top level of the reply. A reply carrying code instead is logged as a
    /// failure, and Ips then stays null, as it also does for an error body.
    /// </summary>
    protected override void ProcessData(JToken token)
    {
      try
      {
        if (token != null)
        {
          JObject jobject = JObject.Parse(token.ToString());
          if (jobject["ips"] != null)
          {
            this.Ips = jobject["ips"].ToObject<string[]>();
            return;
          }
          if (jobject["code"] != null)
            ErrorHelper.ErrorPutting(new Exception("failed code :" + jobject["code"].ToString()), "dns failed", GlobalErrorType.warning);
        }
      }
      catch (JsonReaderException ex)
      {
        ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, false);
      }
      catch (Exception ex)
      {
        ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, false);
      }
    }
    /// <summary>
    /// Nothing here catches a JsonReaderException, so a reply that is not JSON makes JToken.Parse
    /// throw out of Fire.
    /// </summary>
    public override void Fire()
    {
      string str = null;
      string path = GetFullPath();
      str = Get(path);
      if (string.IsNullOrEmpty(str))
        return;
      ProcessData(JToken.Parse(str));
    }
    /// <summary>
    /// Path is already an absolute URL built in the constructor.
    /// </summary>
    public override string GetFullPath()
    {
      return Path;
    }
    /// <summary>
    /// Works like NetBase.Get but records no timing or status. Because IsWithHeader is false,
    /// AdditionHeader adds nothing and makes no token or timestamp request.
    /// </summary>
    private string Get(string uri)
    {
      try
      {
        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
        httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        httpWebRequest.Method = Method;
        httpWebRequest.Timeout = RequestTimeOut;
        if (!AdditionHeader(ref httpWebRequest))
          throw new Exception("additionHeader is error");
        using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
        {
          using (System.IO.Stream responseStream = httpWebResponse.GetResponseStream())
          {
            using (System.IO.StreamReader streamReader = new System.IO.StreamReader(responseStream))
              return streamReader.ReadToEnd();
          }
        }
      }
      catch (WebException ex)
      {
        if (ex.Status == WebExceptionStatus.Timeout)
        {
          if (IsPutUIMessage)
            ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, false);
          else
            ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, false);
        }
      }
      catch (Exception ex)
      {
        ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
      }
      JObject jobject = new JObject();
      jobject.Add("data", "error:request failed");
      return jobject.ToString();
    }
    public NetDns(string dnshost)
    {
      // The timestamp is taken twelve hours after local now and must parse as an int.
      this.timestamp = int.Parse(Snippets.ChinaTimeToTimestamp(DateTime.Now.AddHours(12.0).ToString()));
      Path = string.Format(DnsServerAddress + "/YOUR_ACCOUNT_ID/sign_d?host={0}&t={1}&s=", dnshost, this.timestamp);
      // The signature is the MD5 of host, key and timestamp joined by hyphens, and it is appended
      // as the value of s.
      string signature = Snippets.CreateMD5(string.Format("{0}-{1}-{2}", dnshost, key, this.timestamp));
      Path += signature;
      // Turns signing off, so AdditionHeader returns true without touching the request.
      IsWithHeader = false;
      IsPutUIMessage = false;
    }
  }
}
