using briredor.Extension;
using System.Collections.Generic;

namespace briredor.BLL.NetService
{
    /// <summary>
    /// Marks a message read (POST "id"); the id "0" marks all of the user's messages read.
    /// </summary>
    public class NetMessageMarkRed : NetBase
    {
        public string ID { get; private set; }

        public override string GetParameterData(bool urlEncode = false)
        {
            var list = new List<briredor.Extension.Tuple<string, string>>();
            list.Add(briredor.Extension.Tuple.Create("id", ID));
            return list.JointString();
        }

        public NetMessageMarkRed(TokenInfo token, string id)
        {
            Token = token;
            ID = id;
            Path = "/jsAPI/msg/read";
            Method = "POST";
        }
    }
}
