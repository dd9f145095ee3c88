/*
 * Downloads a URL fully into memory with WebClient and exposes it as a MemoryStream, with Result
 * telling whether it worked.
 */
namespace briredor.BLL.NetService
{
  using briredor.Tools;
  using System;
  using System.IO;
  using System.Net;
  using briredor.Extension;

  public class NetDowload
  {
    public string Path { get; protected set; } = null;
    public Stream Stream { get; protected set; } = null;
    public bool Result { get; protected set; } = false;
    public NetDowload(string path)
    {
      Path = path;
    }
    /// <summary>
    /// On failure, Result becomes false and Stream keeps whatever it held before.
    /// </summary>
    public virtual void Fire()
    {
      try
      {
        byte[] buffer = new WebClient().DownloadData(Path);
        this.Stream = new MemoryStream(buffer);
        Result = true;
      }
      catch (Exception ex)
      {
        ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
        Result = false;
      }
    }
  }
}
