/*
 * Models a chat hall deserialized from JSON, plus three computed image properties for display.
 * Icon is not a plain file name: it holds a JSON object whose icon, background and card keys each
 * name an image, and IconSource, BackgroundSource and CardSource each pull their own key out of
 * it. Every getter follows the same path: pick the name, ask Snippets for a stream from the
 * "images" folder with a bundled default image's pack URI as the third argument, build the bitmap
 * on the UI thread, dispose the stream, and return the bitmap or null.
 */
using System;

using Newtonsoft.Json;

namespace briredor.Model
{
    public class IMHall
    {
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }
        [JsonProperty(PropertyName = "admin_uid")]
        public string Admin_Uid { get; set; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "announcement")]
        public string Announcement { get; set; }
        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }
        [JsonProperty(PropertyName = "sort")]
        public string Sort { get; set; }
        [JsonProperty(PropertyName = "yx_roomid")]
        public string Yx_Roomid { get; set; }
        [JsonProperty(PropertyName = "created_time")]
        public string Created_Time { get; set; }
        [JsonProperty(PropertyName = "im_roomid")]
        public string Im_Roomid { get; set; }
        [JsonProperty(PropertyName = "room_count")]
        public int Room_Count { get; set; }
        /// <summary>
        /// Nested object; Json.NET builds a RoomDetail, which carries the same name and member
        /// counts as HallDetail.
        /// </summary>
        [JsonProperty(PropertyName = "im_room_detail")]
        public RoomDetail Im_Room_Detail { get; set; }

        /// <summary>
        /// 大厅描述
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        // The image properties are typed object (their value is an ImageSource) so that Json.NET can
        // reflect over the model where WPF is absent, as in the tests under Mono.
        /// <summary>
        /// Each read parses Icon again and loads the image again. The result is null on any
        /// failure.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [JsonIgnore]
        public object IconSource
        {
            get
            {
                System.Windows.Media.Imaging.BitmapImage bi = null;

                try
                {
                    // Path.Combine with a single segment returns it unchanged, so strsub is just
                    // "images".
                    var strsub = System.IO.Path.Combine("images");
                    string hallcard = "";
                    // The key lookup runs only when Icon is non-blank and passes IsJson; otherwise
                    // hallcard stays empty and the empty name still goes to GetImageStream. For
                    // example Icon = {"icon":"a.png"} gives "a.png" here, while a bare "a.png"
                    // gives "".
                    if (!string.IsNullOrWhiteSpace(Icon) && Tools.JsonSplit.IsJson(Icon))
                    {
                        hallcard = Extension.ExtensionFunction.GetJSONValue<string>(Newtonsoft.Json.Linq.JToken.Parse(Icon), "icon", "");
                    }

                    // The third argument differs per property: default_icon here,
                    // default_hall_list for the background and default_hall_card for the card.
                    var imageStream = briredor.Tools.Snippets.GetImageStream(strsub, hallcard, @"pack://application:,,,/norlelio;component/Resources/default_icon.png");
                    if (imageStream != null)
                    {
                        // Invoke runs the delegate on the UI thread and waits for it, so the
                        // bitmap is created by the thread that will render it and bi is assigned
                        // before the next line.
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(
                        delegate
                        {
                            bi = briredor.Tools.Snippets.GetImageFromStream(imageStream);
                        }));
                        // Disposed only after Invoke has returned, which means after
                        // GetImageFromStream has returned.
                        imageStream.Dispose();
                    }
                    return bi;
                }
                catch
                {
                    // Any exception, including a null Application.Current or a Parse failure, ends
                    // here; bi is still null unless it was set before the failure.
                    return bi;
                }
            }
        }

        /// <summary>
        /// Same steps as IconSource, but reads the background key.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [JsonIgnore]
        public object BackgroundSource
        {
            get
            {
                System.Windows.Media.Imaging.BitmapImage bi = null;

                try
                {
                    var strsub = System.IO.Path.Combine("images");
                    string hallcard = "";
                    if (!string.IsNullOrWhiteSpace(Icon) && Tools.JsonSplit.IsJson(Icon))
                    {
                        // For example Icon = {"icon":"a.png","background":"b.png"} sends "b.png"
                        // to GetImageStream.
                        hallcard = Extension.ExtensionFunction.GetJSONValue<string>(Newtonsoft.Json.Linq.JToken.Parse(Icon), "background", "");
                    }

                    var imageStream = briredor.Tools.Snippets.GetImageStream(strsub, hallcard, @"pack://application:,,,/norlelio;component/Resources/default_hall_list.png");
                    if (imageStream != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(
                        delegate
                        {
                            bi = briredor.Tools.Snippets.GetImageFromStream(imageStream);
                        }));
                        imageStream.Dispose();
                    }
                    return bi;
                }
                catch
                {
                    return bi;
                }
            }
        }

        /// <summary>
        /// Same steps again, reading the card key and passing the default_hall_card pack URI.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [JsonIgnore]
        public object CardSource
        {
            get
            {
                System.Windows.Media.Imaging.BitmapImage bi = null;

                try
                {
                    var strsub = System.IO.Path.Combine("images");
                    string hallcard = "";
                    if (!string.IsNullOrWhiteSpace(Icon) && Tools.JsonSplit.IsJson(Icon))
                    {
                        hallcard = Extension.ExtensionFunction.GetJSONValue<string>(Newtonsoft.Json.Linq.JToken.Parse(Icon), "card", "");
                    }

                    var imageStream = briredor.Tools.Snippets.GetImageStream(strsub, hallcard, @"pack://application:,,,/norlelio;component/Resources/default_hall_card.png");
                    if (imageStream != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(
                        delegate
                        {
                            bi = briredor.Tools.Snippets.GetImageFromStream(imageStream);
                        }));
                        imageStream.Dispose();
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
