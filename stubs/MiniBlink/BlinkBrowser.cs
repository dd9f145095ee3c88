// Stand-in for the MiniBlink browser control (not served by any registry here): only the members this client calls.
// It draws nothing. Setting Url loads that page with a plain HTTP GET; once it is loaded, HTML holds
// it, Url holds the address it came from (after redirects), and DocumentReadyCallback is raised on
// the control's thread.
using System;
using System.IO;
using System.Net;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace MiniBlinkPinvoke
{
    public class BlinkBrowser : FrameworkElement, IDisposable
    {
        private string url;
        private int loadCount;
        private bool disposed;

        public event Action DocumentReadyCallback;

        public string Url
        {
            get { return url; }
            set
            {
                url = value;
                HTML = null;
                var load = ++loadCount;
                if (disposed || string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                Task.Run(() =>
                {
                    string finalUrl;
                    string html;
                    try
                    {
                        html = Get(value, out finalUrl);
                    }
                    catch (Exception)
                    {
                        // A page that cannot be fetched leaves HTML empty and is not reported ready.
                        return;
                    }
                    Dispatcher.BeginInvoke(new Action(() => EndLoad(load, finalUrl, html)));
                });
            }
        }

        public string HTML { get; private set; }

        public void Dispose()
        {
            disposed = true;
            loadCount++;
            DocumentReadyCallback = null;
            HTML = null;
        }

        private void EndLoad(int load, string finalUrl, string html)
        {
            // A newer navigation or Dispose since this load started makes it stale.
            if (load != loadCount)
            {
                return;
            }
            url = finalUrl;
            HTML = html;
            DocumentReadyCallback?.Invoke();
        }

        private static string Get(string address, out string finalUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(address);
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Encoding encoding;
                try
                {
                    var charset = new ContentType(response.ContentType).CharSet;
                    encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException)
                {
                    // A page without a (known) charset is read as UTF-8.
                    encoding = Encoding.UTF8;
                }
                using (var reader = new StreamReader(response.GetResponseStream(), encoding, true))
                {
                    finalUrl = response.ResponseUri.AbsoluteUri;
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
