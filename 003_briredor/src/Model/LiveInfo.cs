/*
 * Describes a live stream entry from JSON and exposes its cover picture as a WPF image. ImgSource
 * sends Cover_Img to Snippets for a stream from the "live" folder, with an empty third argument
 * rather than a default image's pack URI. It then builds the bitmap on the UI thread and returns
 * null when no stream comes back or anything throws.
 */
using Newtonsoft.Json;
using System;

namespace briredor.Model
{
    public class LiveInfo
    {
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "cover_img")]
        public string Cover_Img { get; set; }
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "live_platform")]
        public string Live_Platform { get; set; }
        [JsonProperty(PropertyName = "live_roomid")]
        public string Live_RoomId { get; set; }
        [JsonProperty(PropertyName = "link")]
        public string Link { get; set; }

        /// <summary>
        /// Computed on each read and never stored, so each read repeats the lookup and the load.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Windows.Media.ImageSource ImgSource
        {
            get
            {
                System.Windows.Media.Imaging.BitmapImage bi = null;

                try
                {
                    var strsub = System.IO.Path.Combine("live");
                    var imageStream = briredor.Tools.Snippets.GetImageStream(strsub, Cover_Img, "");
                    if (imageStream != null)
                    {
                        // Invoke waits for the delegate, so bi holds whatever GetImageFromStream
                        // returned by the time of the return below.
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(
                        delegate
                        {
                            bi = briredor.Tools.Snippets.GetImageFromStream(imageStream);
                        }));
                    }
                    return bi;
                }
                catch
                {
                    return bi;
                }
            }
        }
    }
}
