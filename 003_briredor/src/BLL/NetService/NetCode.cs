/*
 * Wraps a numeric reply code as a NetCodeValue and reacts to it in the constructor. When the value
 * is InvalidLogin and DefaultProcess is on, it logs the URL and calls a static logout hook. The
 * hook is registered through SetLogOutObject and shared by all instances.
 */
namespace briredor.BLL.NetService
{
  using System;
  using briredor.Tools;
  public class NetCode
  {
    public NetCodeValue Value { get; protected set; } = NetCodeValue.Unknown;
    public bool DefaultProcess { get; set; }
    private static ILogOut OutObject { get; set; } = null;
    private string Url { get; set; }
    public NetCode()
    {
      this.Value = NetCodeValue.Unknown;
      this.DefaultProcess = true;
    }
    /// <summary>
    /// Null is ignored, so a registered hook cannot be cleared through this method.
    /// </summary>
    public static void SetLogOutObject(ILogOut outobject)
    {
      if (outobject != null)
        OutObject = outobject;
    }
    public NetCode(NetCodeValue Value, bool DefaultProcess = true, string url = "")
    {
      this.Url = url;
      this.Value = Value;
      this.DefaultProcess = DefaultProcess;
      // Runs during construction, so building a NetCode from a reply is enough to trigger the
      // logout.
      this.PostProcess();
    }
    private void PostProcess()
    {
      if(this.Value == NetCodeValue.Ok || !this.DefaultProcess)
        return;
      if(this.Value == NetCodeValue.InvalidLogin)
      {
        LogHepler.WriteLog("logout api " + this.Url, "log\\httplog.log", LogLevel.Debug, 5242880L);
        // Does nothing when no hook has been registered.
        OutObject?.LogOut(false, true);
      }
    }
    /// <summary>
    /// Numbers not defined in NetCodeValue map to Unknown instead of being cast.
    /// </summary>
    public static NetCodeValue ToNetCodeValue(int n)
    {
      if(!Enum.IsDefined(typeof (NetCodeValue), n))
              return NetCodeValue.Unknown;
      return (NetCodeValue) n;
    }
  }
}
