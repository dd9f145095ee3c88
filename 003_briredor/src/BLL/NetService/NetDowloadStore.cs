/*
 * Downloads with a disk cache. The file is stored under a config directory named from the URL and
 * fetched only when it is not already there, then read back into Stream.
 */
namespace briredor.BLL.NetService
{
  using briredor.Tools;
  using System;
  using System.IO;
  using System.Linq;
  using System.Net;
  public class NetDowloadStore : NetDowload
  {
    public string StoreParentDir { get; protected set; }
    public string LocalPath { get; protected set; }
    public NetDowloadStore(string path, string storeparentdir) : base(path)
    {
      this.StoreParentDir = storeparentdir;
    }
    public override void Fire()
    {
      try
      {
        Uri uri = new Uri(Path);
        string[] segments = uri.Segments;
        var count = segments.Count();
        if (string.IsNullOrEmpty(StoreParentDir))
          if(count > 2)
          {
            StoreParentDir = segments[count - 2];
            StoreParentDir = StoreParentDir.TrimEnd('/');
          }
          else
          {
            StoreParentDir = ".";
          }
        // A URL that has only the root segment has no file name, and Result is set to false.
        string fileName = count > 1 ? segments[count - 1] : string.Empty;
        if (string.IsNullOrWhiteSpace(fileName))
        {
          Result = false;
          return;
        }
        string directory = ConfigHelper.CreateConfigDirectory(StoreParentDir) + "\\";
        if(string.IsNullOrWhiteSpace(directory))
        {
          Result = false;
          return;
        }
        LocalPath = (directory + fileName);
        // An existing file is reused as is, without a new download.
        if(!File.Exists(LocalPath))
        {
          WebClient webClient = new WebClient();
          byte[] bytes = webClient.DownloadData(uri);
          using (FileStream fileStream = File.Open(LocalPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
          {
            fileStream.Seek(0L, SeekOrigin.Begin);
            fileStream.Write(bytes, 0, bytes.Length);
          }
        }
        FileStream readStream = File.Open(LocalPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        byte[] content = new byte[readStream.Length];
        readStream.Read(content, 0, content.Length);
        Stream = new MemoryStream(content);
        readStream.Close();
        // An empty file is deleted so that the next Fire downloads it again, but this call still
        // ends with Result true and an empty Stream.
        if(content.Length == 0)
        {
          File.Delete(LocalPath);
        }
      }
      catch (Exception ex)
      {
        ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
        ErrorHelper.ErrorPutting(new Exception("url is " + this.Path + " "), "dowload error", GlobalErrorType.warning);
        LocalPath = string.Empty;
        Stream = null;
        Result = false;
        return;
      }
      this.Result = true;
    }
  }
}
