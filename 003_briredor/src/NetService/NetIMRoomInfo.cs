/*
 * Fetches one chat room's details by display id and sends the id as a query string on the path
 * rather than as body data. ProcessData stores the response's "room" object in IMRommInfo.
 */
using System;

namespace briredor.NetService {
    using System.Web;
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;
    using briredor.BLL.NetService;
    using briredor.Extension;
    using briredor.Model;
    using briredor.Tools;
public class NetIMRoomInfo:NetBase {

    /// <summary>
    /// 读取到的房间信息
    /// </summary>
    public IMRoom IMRommInfo { get; set; }

    protected override void ProcessData(JToken token) {
        try {
            if (this.Code.Value == NetCodeValue.Ok && token != null) {
                this.IMRommInfo = token.GetJSONValue<IMRoom>("room");
            }
        } catch (System.Exception ex) {
            ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning);
        }
    }

    public NetIMRoomInfo(TokenInfo token, String display_id) {
        // The display id is URL-encoded before it is joined, because it ends up inside the path
        // itself.
        var pars = new List<Tuple<string, string>>() { Tuple.Create("display_id", HttpUtility.UrlEncode(display_id)) }.JointString(true, "&", "=");
        this.Path = "/im/room/info";
        // If the joined string comes back empty, the path stays "/im/room/info" and no "?" is
        // appended.
        if (!string.IsNullOrEmpty(pars)) {
            this.Path = this.Path + "?" + pars;
        }
        this.Token = token;
    }
}
}
