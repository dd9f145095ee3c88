using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace briredor.NetService
{
    /// <summary>
    /// Task record filled by Json.NET. Every field is a string, including Reward, Start_At, End_At
    /// and Finished, so callers parse them themselves.
    /// </summary>
    public class TaskInfo
    {
        [JsonProperty(PropertyName = "id")]
        public string ID { get; set; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [JsonProperty(PropertyName = "intro")]
        public string Intro { get; set; }
        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }
        [JsonProperty(PropertyName = "game_id")]
        public string Game_ID { get; set; }
        [JsonProperty(PropertyName = "reward")]
        public string Reward { get; set; }
        [JsonProperty(PropertyName = "start_at")]
        public string Start_At { get; set; }
        [JsonProperty(PropertyName = "end_at")]
        public string End_At { get; set; }
        [JsonProperty(PropertyName = "finished")]
        public string Finished { get; set; }

        /// <summary>
        /// Left out of JSON and hidden from the debugger, because reading it loads an image. Each
        /// read repeats the load, and nothing is stored on this object. Typed object (an
        /// ImageSource or null, which an Image binds as is) so that reading the task's members
        /// (Json.NET does) needs no WPF assembly.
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
                    // Path.Combine with one argument returns it unchanged, so this is just the
                    // subfolder name "taskimage".
                    var strsub = System.IO.Path.Combine("taskimage");
                    var imageStream = briredor.Tools.Snippets.GetImageStream(strsub, Icon, @"pack://application:,,,/norlelio;component/Resources/steam.svg");
                    if (imageStream != null)
                    {
                        // The BitmapImage is built on the UI thread through the dispatcher. Invoke
                        // blocks until the delegate has run, so bi is set before the return below.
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
                    // Any failure yields null rather than throwing into a binding.
                    return bi;
                }
            }
        }
    }

    public class TaskQueryInfo
    {
        public List<TaskInfo> TaskInfoList = new List<TaskInfo>();
    }
}
