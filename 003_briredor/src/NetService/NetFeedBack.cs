/*
 * Posts a feedback comment and an optional game name with the caller's token. Both values are
 * fixed at construction. GetParameterData silently swallows exceptions and returns an empty body.
 */
using briredor.BLL.NetService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace briredor.NetService
{
    using briredor.Extension;

    public class NetFeedBack : NetBase
    {
        public string Comment { get; private set; }
        public string Game_Name { get; private set; }
        
        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                List<Tuple<string, string>> jointList = new List<Tuple<string, string>>();
                // game_name is added ahead of comment even when it is left at its default empty
                // string.
                jointList.Add(Tuple.Create("game_name", Game_Name));
                jointList.Add(Tuple.Create("comment", Comment));
                return jointList.JointString(true, "&", "=");
            }
            catch (JsonReaderException) { }
            catch (Exception) { }
            return string.Empty;
        }

        public NetFeedBack(TokenInfo token, string comment, string game_name = "")
            : base()
        {
            Game_Name = game_name;
            Comment = comment;
            Token = token;
            Path = "/jsAPI/user/feedback";
            Method = "POST";
        }
    }
}
