/*
 * Models a chat room deserialized from JSON, with change notification for the favourite flag and
 * two computed images. Fav is the only property that raises PropertyChanged, so a bound view
 * updates when it flips. Icon is a plain string here: IconSource passes it whole to Snippets,
 * while CardSource splits it on '|' and uses the third piece. Both image getters load from the
 * "images" folder, build the bitmap on the UI thread, dispose the stream and return the image or
 * null.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace briredor.Model
{
    public class IMRoom : System.ComponentModel.INotifyPropertyChanged
    {
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }
        [JsonProperty(PropertyName = "uid")]
        public string Uid { get; set; }
        [JsonProperty(PropertyName = "hall_id")]
        public string Hall_Id { get; set; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "display_id")]
        public string Display_Id { get; set; }
        [JsonProperty(PropertyName = "announcement")]
        public string Announcement { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore, a JSON null leaves Icon as it was instead of overwriting
        /// it, and a null Icon is left out when serializing; the same holds for im_room_detail
        /// below.
        /// </summary>
        [JsonProperty(PropertyName = "icon", NullValueHandling = NullValueHandling.Ignore)]
        public string Icon { get; set; }
        [JsonProperty(PropertyName = "user_limit")]
        public string User_Limit { get; set; }
        [JsonProperty(PropertyName = "im_roomid")]
        public string IM_RoomId { get; set; }
        [JsonProperty(PropertyName = "sort")]
        public int Sort { get; set; }
        [JsonProperty(PropertyName = "created_time")]
        public string Created_Time { get; set; }
        [JsonProperty(PropertyName = "im_room_detail", NullValueHandling = NullValueHandling.Ignore)]
        public RoomDetail Im_Room_Detail { get; set; }
        [JsonProperty(PropertyName = "join_pass")]
        public string Join_Pass { get; set; }

        /// <summary>
        /// Backing field for Fav; it starts false, so a payload without fav leaves the room not
        /// favourited.
        /// </summary>
        bool _Fav = false;
        [JsonProperty(PropertyName = "fav")]
        public bool Fav 
        { 
            get
            {
                return _Fav;
            }
            set
            {
                // The equality check stops a redundant event: setting true when already true
                // raises nothing. Json.NET writes fav through this setter too, so deserializing
                // also goes through the check.
                if(value != _Fav)
                {
                    _Fav = value;
                    NotifyPropertyChanged("Fav");
                }
            }
        }

        /// <summary>
        /// 房间描述
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        // The image properties are typed object (their value is an ImageSource) so that Json.NET can
        // reflect over the model where WPF is absent, as in the tests under Mono.
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        [JsonIgnore]
        public object IconSource
        {
            get
            {
                System.Windows.Media.Imaging.BitmapImage bi = null;

                try
                {
                    var strsub = System.IO.Path.Combine("images");
                    // The whole Icon string is the name, even when it contains the '|' separators
                    // that CardSource splits.
                    var imageStream = briredor.Tools.Snippets.GetImageStream(strsub, Icon, @"pack://application:,,,/norlelio;component/Resources/roomdefault.svg");
                    if (imageStream != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(
                        delegate
                        {
                            bi = briredor.Tools.Snippets.GetImageFromStream(imageStream);
                        }));
                        // Disposed after Invoke returns, that is, after GetImageFromStream has
                        // returned on the UI thread.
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
                    string cardname = "";
                    if (!string.IsNullOrWhiteSpace(Icon))
                    {
                        // Only an Icon of exactly three '|'-separated parts yields a card name:
                        // "a|b|c" gives "c", while "a|b" or "a|b|c|d" give "" and still call
                        // GetImageStream with the empty name.
                        var icons = Icon.Split('|');
                        cardname = icons.Length==3? icons[2]:"";
                    }

                    var imageStream = briredor.Tools.Snippets.GetImageStream(strsub, cardname, @"pack://application:,,,/norlelio;component/Resources/default_hall_card.png");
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
                    // Any exception, such as a null Application.Current, returns bi, which is null
                    // unless the bitmap was built before the failure.
                    return bi;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name; with no handler attached it does
        /// nothing.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
