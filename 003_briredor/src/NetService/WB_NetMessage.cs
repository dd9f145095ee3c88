/*
 * Fetches message entries with a GET to the message path using the given token, and fills
 * MessageContents from the list field when the inherited Code is Ok.
 */
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.NetService
{
    public class WB_NetMessage : NetBase
    {
        public List<MessageContent> MessageContents { get; set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                //返回值判断
                if (Code.Value == NetCodeValue.Ok)
                {
                    // A JSON null list returns early, leaving MessageContents as it was; a missing
                    // list key yields a null token, and calling Equals on it throws into the
                    // general catch.
                    if (token["list"].Equals(JValue.CreateNull()))
                    {
                        return;
                    }
                    // Re-parses the token's text as an object before reading list, so a non-object
                    // token fails here.
                    MessageContents = JObject.Parse(token.ToString())["list"].ToObject<List<MessageContent>>();
                }
            }
            catch(JsonReaderException error)
            {
                ErrorHelper.ErrorPutting(error, error.TargetSite?.Name, GlobalErrorType.warning);
            }
            catch(Exception error)
            {
                ErrorHelper.ErrorPutting(error, error.TargetSite?.Name, GlobalErrorType.warning);
            }
        }
        public WB_NetMessage(TokenInfo token)
        {
            Token = token;
            Path = "/jsAPI/msg/cybercafe";
            Method = "GET";
        }
    }
}
