/*
 * Creates an IM chat room inside a hall via POST with the caller's token. The constructor keeps
 * every input in private properties, converting the user limit to text. GetParameterData turns
 * them into a form body, adding the password and announcement only when they are not blank.
 * ProcessData reads the room object from the response into IMRommInfo, and both methods log
 * exceptions as warnings.
 */
using briredor.BLL.NetService;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.NetService
{
    using briredor.Extension;

    public class NetIMRoomCreate : NetBase
    {
        private string Hall_id { get; set; }
        private string User_Limit { get; set; }
        private string Title { get; set; }
        private string Announcement { get; set; }
        private string Password { get; set; }

        public IMRoom IMRommInfo { get; set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok)
                {
                    IMRommInfo = token.GetJSONValue<IMRoom>("room");
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }
        public override string GetParameterData(bool urlEncode = false)
        {
            try
            {
                List<Tuple<string, string>> joint = new List<Tuple<string, string>>();
                joint.Add(Tuple.Create("hall_id", Hall_id));
                // hall_id, user_limit and title are always added, in that order, whatever their
                // values.
                joint.Add(Tuple.Create("user_limit", User_Limit));
                joint.Add(Tuple.Create("title", Title));
                // IsNullOrWhiteSpace drops a null password as well as one like "   ", so the body
                // then has no pass field.
                if (!string.IsNullOrWhiteSpace(Password))
                    joint.Add(Tuple.Create("pass", Password));
                if (!string.IsNullOrWhiteSpace(Announcement))
                    joint.Add(Tuple.Create("announcement", Announcement));
                return joint.JointString(true, "&", "=");                
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
            // Reached only after an exception was logged; the caller then receives an empty body.
            return string.Empty;
        }
        public NetIMRoomCreate(TokenInfo token, string hall_id, int user_limit, string title, string announcement, string password)
            : base()
        {
            //3.5.	IM 聊天室创建
            Token = token;
            this.Hall_id = hall_id;
            // The int is stored as its decimal string, so 20 becomes "20".
            User_Limit = user_limit.ToString();
            Title = title;
            Password = password;
            Announcement = announcement;
            Path = "/im/room/create";
            Method = "POST";
        }
    }
}
