using briredor.BLL.Model;
using briredor.Extension;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.BLL.NetService
{
    /// <summary>
    /// One page of the user's messages (GET with the user's token): the messages, whether another
    /// page follows, and the online-display setting the server sends with them.
    /// </summary>
    public class NetMessage : NetBase
    {
        public List<MessageContent> MessageContents { get; set; }

        public bool Has_Next { get; set; }

        public int Current_Online_Display { get; set; }

        /// <summary>
        /// isnew 1 asks only for unread messages; maxid asks only for messages after that id.
        /// </summary>
        public NetMessage(TokenInfo token, int page = 0, int limit = 99, int isnew = 0, string maxid = "0")
        {
            var tupleList = new List<briredor.Extension.Tuple<string, string>>();
            tupleList.Add(briredor.Extension.Tuple.Create("page", page.ToString()));
            tupleList.Add(briredor.Extension.Tuple.Create("limit", limit.ToString()));
            tupleList.Add(briredor.Extension.Tuple.Create("is_new", isnew.ToString()));
            tupleList.Add(briredor.Extension.Tuple.Create("max_id", maxid));
            Path = "/jsAPI/msg/query?" + tupleList.JointString();
            Token = token;
            Method = "GET";
        }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    MessageContents = token.GetJSONValue<List<MessageContent>>("list", null) ?? new List<MessageContent>();
                    Has_Next = token.GetJSONValue<bool>("has_next", false);
                    Current_Online_Display = token.GetJSONValue<int>("current_online_display", 0);
                }
            }
            catch (JsonReaderException error)
            {
                ErrorHelper.ErrorPutting(error, error.TargetSite?.Name, GlobalErrorType.warning);
            }
            catch (Exception error)
            {
                ErrorHelper.ErrorPutting(error, error.TargetSite?.Name, GlobalErrorType.warning);
            }
        }
    }
}
