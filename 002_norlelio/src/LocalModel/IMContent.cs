/*
 * Holds one chat message: sender ID, nickname, text, message type, an extra payload and a
 * timestamp set when the object is created. IconSource turns the UserIcon name into an image. It
 * asks Snippets for a stream from the userimage folder, then decodes that stream on the WPF
 * dispatcher thread.
 */
using briredor.Tools;
using System;
using System.Windows;
using System.Windows.Media;

namespace norlelio.LocalModel
{
    /// <summary>
    /// 消息包
    /// </summary>
    public class IMContent
    {
        /// <summary>
        /// 发送者ID
        /// </summary>
        public string SenderID { get; set; }
        /// <summary>
        /// 发送者昵称
        /// </summary>
        public string SenderName { get; set; }
        /// <summary>
        /// 发送内容
        /// </summary>
        public string SenderContent { get; set; }
        /// <summary>
        /// 用户头像
        /// </summary>
        public string UserIcon { get; set; }
        /// <summary>
        /// 消息类型
        /// </summary>
        public IMMsgType MsgType { get; set; }
        /// <summary>
        /// 额外数据
        /// </summary>
        public object DataContext { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public DateTime MsgTimeStamp { get; set; }
        /// <summary>
        /// 用户头像
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public ImageSource IconSource
        {
            get
            {
                System.Windows.Media.Imaging.BitmapImage bi = null;
                try
                {
                    // Path.Combine with a single argument returns it unchanged, so folder is just
                    // the relative name userimage.
                    string folder = System.IO.Path.Combine("userimage");
                    var imageStream = Snippets.GetImageStream(folder, UserIcon, $"pack://application:,,,/norlelio;component/Resources/man.svg");
                    if (imageStream != null)
                    {
                        // Dispatcher.Invoke is synchronous, so bi is assigned before the getter
                        // returns. The BitmapImage is created on the UI thread that renders it.
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                          delegate
                          {
                              bi = Snippets.GetImageFromStream(imageStream);
                              return;
                          }
                      ));
                    }
                    // With no stream returned, bi is still null.
                    return bi;
                }
                catch
                {
                    // Any failure in lookup or decoding is swallowed, and the getter returns bi as
                    // it stands, normally null.
                    return bi;
                }
            }
        }

        public IMContent()
        {
            // Stamps the local creation time; the public setter can overwrite it.
            MsgTimeStamp = DateTime.Now;
        }
    }
}
