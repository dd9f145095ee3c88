/*
 * Holds advertisement records read from JSON, one AdvInfo per slot, with AdvList grouping three
 * named slots. AdvImageSource turns the Dispaly_Image value into a WPF image on demand. It asks
 * the shared Snippets helper for a stream from the "advimage" folder, then builds the bitmap on
 * the UI thread through the dispatcher. It returns that bitmap, or null when no stream comes back
 * or any step throws.
 */
using Newtonsoft.Json;
using System;

namespace briredor.Model
{
    public class AdvInfo
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "pos_code")]
        public string Pos_Code { get; set; }
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "display_image")]
        public string Dispaly_Image { get; set; }
        [JsonProperty(PropertyName = "display_text")]
        public string Display_Text { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Computed on every read and never stored; the debugger attribute keeps the watch window
        /// from running the load.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Windows.Media.ImageSource AdvImageSource
        {
            get
            {
                System.Windows.Media.Imaging.BitmapImage bi = null;

                try
                {
                    var strsub = System.IO.Path.Combine("advimage");
                    var imageStream = briredor.Tools.Snippets.GetImageStream(strsub, Dispaly_Image, "");
                    if (imageStream != null)
                    {
                        // Invoke blocks until the delegate has run, so bi is set before the return
                        // below; a null Application.Current throws and lands in the catch.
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

    public class AdvList
    {
        /// <summary>
        /// 标签横条广告
        /// </summary>
        [JsonProperty(PropertyName = "tag_row_img")]
        public AdvInfo Tag_Row_Img { get; set; }

        /// <summary>
        /// 标签横条广告
        /// </summary>
        [JsonProperty(PropertyName = "tab_row_img")]
        public AdvInfo Tab_Row_Img { get; set; }

        [JsonProperty(PropertyName = "top_box_icon")]
        public AdvInfo Top_Box_Icon { get; set; }
    }
}
