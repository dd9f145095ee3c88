/*
 * Holds a player's profile summary from JSON and builds an avatar image from it, with the totals
 * kept as strings as received. IconSource appends Avatar to a fixed avatar URL prefix with a .jpg
 * suffix. It asks Snippets for a stream from the "steam" folder, passing a bundled default image's
 * pack URI, and builds the bitmap on the UI thread, returning null on any failure.
 */
using Newtonsoft.Json;
using System;

namespace briredor.Model
{
    public class SteamInfo
    {
        /// <summary>
        /// 用户头像
        /// </summary>
        [JsonProperty(PropertyName = "avatar")]
        public string Avatar { get; set; }

        /// <summary>
        /// 用户昵称
        /// </summary>
        [JsonProperty(PropertyName = "nick")]
        public string Nick { get; set; } = "同步中";

        /// <summary>
        /// 游戏总数
        /// </summary>
        [JsonProperty(PropertyName = "total_games")]
        public string Total_Games { get; set; }

        /// <summary>
        /// 游戏价值
        /// </summary>
        [JsonProperty(PropertyName = "total_game_value")]
        public string Total_Game_Value { get; set; }

        /// <summary>
        /// 游戏时长
        /// </summary>
        [JsonProperty(PropertyName = "total_hours")]
        public string Total_Hours { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Windows.Media.ImageSource IconSource
        {
            get
            {
                System.Windows.Media.Imaging.BitmapImage bi = null;

                try
                {
                    var strsub = System.IO.Path.Combine("steam");
                    // Example: Avatar "abc123" gives the prefix followed by "abc123.jpg"; a null
                    // Avatar concatenates as empty, giving just ".jpg" after the prefix.
                    var url = "https://steamcdn-a.akamaihd.net/steamcommunity/public/images/avatars/ce/" + Avatar + ".jpg";

                    var imageStream = briredor.Tools.Snippets.GetImageStream(strsub, url, @"pack://application:,,,/norlelio;component/Resources/steam_default.jpg");
                    if (imageStream != null)
                    {
                        // Invoke waits for the UI thread, so bi is assigned before it is returned.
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
