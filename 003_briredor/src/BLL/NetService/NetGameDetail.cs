using briredor.BLL.Mode;
using briredor.BLL.Model;
using briredor.Model;
using briredor.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace briredor.BLL.NetService
{
    using briredor.Extension;

    /// <summary>
    /// The detail of a game for one mode: its nodes, the go-back nodes, its areas, the relay
    /// configuration and the usage type. Asked for by operator type (a game without areas) or by
    /// the server and source of a chosen area.
    /// </summary>
    public class NetGameDetail : NetBase
    {
        public GameNodeList GameNodeList { get; set; }

        public GameNodeList GoBackNodeList { get; set; }

        public List<GameAreaInfo> GameAreaList { get; set; } = new List<GameAreaInfo>();

        /// <summary>
        /// The relay configuration as the server writes it (JSON text).
        /// </summary>
        public string SS_Conf { get; set; }

        /// <summary>
        /// The name of the game's desktop shortcut.
        /// </summary>
        public string Shortcut_Name { get; set; }

        public string _Usage_Type { get; set; }

        public NetModeType Mode { get; private set; }

        protected override void ProcessData(JToken token)
        {
            try
            {
                if (Code.Value == NetCodeValue.Ok && token != null)
                {
                    GameNodeList = new GameNodeList { List = token.GetJSONValue("nodes", new List<GameNodeInfo>()) ?? new List<GameNodeInfo>() };
                    GoBackNodeList = new GameNodeList { List = token.GetJSONValue("goback_nodes", new List<GameNodeInfo>()) ?? new List<GameNodeInfo>() };
                    GameAreaList = token.GetJSONValue("areas", new List<GameAreaInfo>()) ?? new List<GameAreaInfo>();
                    SS_Conf = token["ss_conf"]?.ToString(Formatting.None);
                    Shortcut_Name = token.GetJSONValue<string>("shortcut_name");
                    _Usage_Type = token.GetJSONValue<string>("usage_type");
                }
            }
            catch (JsonReaderException jex) { ErrorHelper.ErrorPutting(jex, jex.TargetSite?.Name, GlobalErrorType.warning, true); }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
            }
        }

        /// <summary>
        /// The usage type the detail names, by description or name; the first value when it names
        /// none.
        /// </summary>
        public Usage_Type GetUsage_Type()
        {
            return EnumHelper.GetValue<Usage_Type>(_Usage_Type);
        }

        /// <summary>
        /// A game without areas: its nodes for the user's network operator.
        /// </summary>
        public NetGameDetail(TokenInfo token, string game_id, NetModeType mode, int operator_type)
            : this(token, game_id, mode, Tuple.Create("operator_type", operator_type.ToString()))
        {
        }

        /// <summary>
        /// A game with areas: the nodes of the area named by server_id and src_id ("0" for none).
        /// </summary>
        public NetGameDetail(TokenInfo token, string game_id, string server_id, string src_id, NetModeType mode)
            : this(token, game_id, mode, Tuple.Create("server_id", server_id ?? "0"), Tuple.Create("src_id", src_id ?? "0"))
        {
        }

        private NetGameDetail(TokenInfo token, string game_id, NetModeType mode, params Tuple<string, string>[] args)
            : base()
        {
            Token = token;
            Mode = mode;
            Path = "/jsAPI/games/detail";
            RequestTimeOut = 10000;
            List<Tuple<string, string>> joint = new List<Tuple<string, string>>();
            joint.Add(Tuple.Create("game_id", game_id));
            joint.AddRange(args);
            joint.Add(Tuple.Create("mode", ((int)mode).ToString()));
            Path += "?" + joint.JointString(true, "&", "=");
        }
    }
}
