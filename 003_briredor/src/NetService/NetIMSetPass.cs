/*
 * Sends a POST that sets a new password for a chat room. The constructor stores the token, the
 * room id and the password, and GetParameterData sends them as form pairs.
 */
namespace briredor.NetService {
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;
    using briredor.BLL.NetService;
    using briredor.Extension;
public class NetIMSetPass:NetBase {

    public string Display_Id { get; set; }

    public string New_Pass { get; set; }

    /// <summary>
    /// The response body is never read, so this class has no result fields beyond what NetBase
    /// itself holds.
    /// </summary>
    protected override void ProcessData(JToken token) {
        return;
    }

    public override string GetParameterData(bool urlEncode=false) {
        try {
            // New_Pass goes out under the key "pass", not "new_pass". On an exception a warning is
            // logged and empty data is returned.
            return new List<Tuple<string, string>>() {
                Tuple.Create("display_id",Display_Id),
                Tuple.Create("pass",New_Pass)
            }.JointString(true, "&", "=");
        } catch (System.Exception ex) {
            Tools.ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, Tools.GlobalErrorType.warning);
        }
        return string.Empty;
    }

    public NetIMSetPass(TokenInfo token, string roomid, string new_pass) {
        this.Token = token;
        this.Display_Id = roomid;
        this.New_Pass = new_pass;
        this.Path = "/im/room/set_pass";
        Method = "POST";
    }
}
}
