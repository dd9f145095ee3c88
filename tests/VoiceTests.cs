using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using briredor.BLL.NetService;
using briredor.Extension;
using briredor.Model;
using briredor.NetService;
using norlelio.LocalModel;
using TIMSDK;
using TIMSDK.API.Core.Command;
using TIMSDK.Core.Client;
using TIMSDK.Enum;
using TIMSDK.Model;
using Xunit;

namespace tests
{
    /// <summary>
    /// The voice halls and rooms, through the services, the IM SDK and the rules their view
    /// models (which name WPF types) call, in the order they call them.
    /// </summary>
    public class VoiceTests
    {
        private static string Room(string displayId, string imRoomId, string pass)
        {
            return "{\"id\":\"" + displayId + "\",\"uid\":\"owner\",\"hall_id\":\"1\",\"title\":\"Room " + displayId + "\",\"display_id\":\"" + displayId
                + "\",\"user_limit\":\"10\",\"im_roomid\":\"" + imRoomId + "\",\"join_pass\":\"" + pass + "\"}";
        }

        [Fact]
        public void HallsAreFetchedPageByPageFilteredAndAHallsRoomsParsed()
        {
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                if (r.Path == "/im/hall/list")
                    return r.Query.Contains("page=0")
                        ? TestServer.Answer(200, "ok", "{\"halls\":[{\"id\":\"1\",\"title\":\"Racing Hall\",\"im_roomid\":\"g1\"},{\"id\":\"2\",\"title\":\"Chat\",\"im_roomid\":\"g2\"}],\"has_next\":true}")
                        : TestServer.Answer(200, "ok", "{\"halls\":[{\"id\":\"3\",\"title\":\"racing club\",\"im_roomid\":\"g3\"}],\"has_next\":false}");
                if (r.Path == "/im/room/list" && r.Query.Contains("hall_id=1&"))
                    return TestServer.Answer(200, "ok", "{\"rooms\":[" + Room("801", "r801", "") + "," + Room("802", "r802", "1234") + "],\"has_next\":false}");
                return TestServer.Answer(-2000, "no such hall", null);
            })))
            {
                // TIMAudioViewModel.GetHalls: every page until has_next is false.
                List<IMHall> halls = new List<IMHall>();
                bool hasNext = true;
                int page = 0;
                while (hasNext)
                {
                    NetIMHalls net = new NetIMHalls(null, "", page, 1500);
                    net.Fire();
                    hasNext = net.Has_Next;
                    Assert.Equal(NetCodeValue.Ok, net.Code.Value);
                    halls.AddRange(net.Halls);
                    page++;
                }
                Assert.Equal(new[] { "1", "2", "3" }, halls.Select(x => x.ID).ToArray());

                // HallViewModel.SelectHall: the hall filter keeps the titles holding the key, in any case.
                Assert.Equal(new[] { "1", "3" }, halls.FindAll(x => x.Title.ContainsEx("RACING", StringComparison.OrdinalIgnoreCase)).Select(x => x.ID).ToArray());
                Assert.Empty(halls.FindAll(x => x.Title.ContainsEx("nothing", StringComparison.OrdinalIgnoreCase)));

                // HallViewModel.GetHallInfo: the joined hall's rooms.
                NetIMRooms rooms = new NetIMRooms(null, "1", 0, 1500);
                rooms.Fire();
                Assert.False(rooms.Has_Next);
                Assert.Equal(new[] { "801", "802" }, rooms.Rooms.Select(x => x.Display_Id).ToArray());
                Assert.Equal("r802", rooms.Rooms[1].IM_RoomId);
                Assert.Equal("1234", rooms.Rooms[1].Join_Pass);
                Assert.Equal("1", rooms.Rooms[0].Hall_Id);

                // A hall the server refuses gives no rooms.
                NetIMRooms refused = new NetIMRooms(null, "9", 0, 1500);
                refused.Fire();
                Assert.NotEqual(NetCodeValue.Ok, refused.Code.Value);
                Assert.Null(refused.Rooms);
            }
        }

        [Fact]
        public void APasswordRoomRefusesAWrongPasswordJoinsWithTheRightOneAndItsMessagesComeBack()
        {
            string group = "room-" + Guid.NewGuid().ToString("N");
            string pass = null;
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                if (r.Path == "/im/room/set_pass")
                {
                    pass = HttpUtility.ParseQueryString(r.Body)["pass"];
                    return TestServer.Answer(200, "ok", "{}");
                }
                if (r.Path == "/im/room/info" && r.Query.Contains("display_id=800"))
                    return TestServer.Answer(200, "ok", "{\"room\":" + Room("800", group, pass) + "}");
                return TestServer.Answer(-2000, "no such room", null);
            })))
            {
                // The owner sets the room's password (IMCreateRoomViewModel, modify).
                NetIMSetPass setPass = new NetIMSetPass(null, "800", "1234");
                setPass.Fire();
                Assert.Equal(NetCodeValue.Ok, setPass.Code.Value);
                Assert.Equal("800", HttpUtility.ParseQueryString(server.Seen("/im/room/set_pass").Single().Body)["display_id"]);

                // IMRoomViewModel.EnterIntoRoom: another user's room with a password asks for it,
                // and PasswordAuthentificationViewModel lets in only the same text.
                NetIMRoomInfo info = new NetIMRoomInfo(null, "800");
                info.Fire();
                IMRoom room = info.IMRommInfo;
                Assert.True(room.Uid != "joiner" && !string.IsNullOrWhiteSpace(room.Join_Pass));
                Func<string, bool> verify = typed => typed != null && typed.Equals(room.Join_Pass);
                Assert.False(verify("0000"));
                Assert.False(verify(null));
                Assert.True(verify("1234"));

                // TIMAudioViewModel: the SDK, its receive callback, the room's message list.
                ObservableCollection<IMContent> roomMessages = new ObservableCollection<IMContent>();
                EventHandler<TIMAddRecvNewMsgArgs> received = (s, e) =>
                {
                    foreach (TMessage msg in e.MsgArray.Where(x => x.kTIMMsgConvId == room.IM_RoomId))
                        foreach (TextElem text in msg.kTIMMsgElemArray.Where(x => x.kTIMElemType == TIMElemType.TIM_TEXT_ELEM))
                            roomMessages.Add(new IMContent { MsgType = IMMsgType.Text, SenderContent = text.kTIMTextElemContent, SenderID = msg.kTIMMsgSender });
                };
                Assert.Equal(TIMResult.TIM_SUCC, TIMClient.IMInit(0, new SdKConfig()));
                TIMGlobal.RegisterTIMCallBack();
                TIMGlobal.TIMAddRecvNewMsgChangedHandler += received;
                try
                {
                    IMResult result = null;
                    TIMClient.IMLogin("owner", "sig", r => result = r);
                    TIMClient.IMGroupJoin(room.IM_RoomId, "", r => result = r);
                    Assert.Equal(0, result.code);

                    TIMClient.IMLogin("joiner", "sig", r => result = r);
                    // Before joining, the room takes no message from the user.
                    TIMClient.IMMsgSendNewMsg(room.IM_RoomId, TIMConvType.TIM_GROUP, Text("too early"), r => result = r);
                    Assert.NotEqual(0, result.code);
                    TIMClient.IMGroupJoin(room.IM_RoomId, "", r => result = r);
                    Assert.Equal(0, result.code);
                    TIMClient.IMGroupGetMemberInfoList(new GroupGetMemberInfoListParam { kTIMGroupGetMemberInfoListParamGroupId = room.IM_RoomId }, r =>
                        Assert.Equal(new[] { "owner", "joiner" }, r.GroupGetMemberInfoListResult.kTIMGroupGetMemberInfoListResultInfoArray.Select(x => x.kTIMGroupMemberInfoIdentifier).ToArray()));

                    TIMClient.IMMsgSendNewMsg(room.IM_RoomId, TIMConvType.TIM_GROUP, Text("hello room"), r => result = r);
                    Assert.Equal(0, result.code);
                    IMContent got = Assert.Single(roomMessages);
                    Assert.Equal("hello room", got.SenderContent);
                    Assert.Equal("joiner", got.SenderID);

                    TIMClient.IMGroupQuit(room.IM_RoomId, r => result = r);
                    Assert.Equal(0, result.code);
                }
                finally
                {
                    TIMGlobal.TIMAddRecvNewMsgChangedHandler -= received;
                    TIMClient.IMUninit();
                }
            }
        }

        [Fact]
        public void ARoomFavouritedThenUnfavouritedLeavesTheFavouritesAsTheServerKeepsThem()
        {
            HashSet<string> favourites = new HashSet<string>();
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                if (r.Path == "/im/room/fav")
                    favourites.Add(HttpUtility.ParseQueryString(r.Body)["display_id"]);
                else if (r.Path == "/im/room/unfav")
                    favourites.Remove(HttpUtility.ParseQueryString(r.Body)["display_id"]);
                else if (r.Path == "/im/room/favorites")
                    return TestServer.Answer(200, "ok", "{\"rooms\":[" + string.Join(",", favourites.Select(x => Room(x, "r" + x, ""))) + "]}");
                else
                    return TestServer.Answer(-2000, "unknown", null);
                return TestServer.Answer(200, "ok", "{}");
            })))
            {
                // IMRoomViewModel.FavCurrentRoom, then HallViewModel.GetFavoritesRooms.
                new NetIMRoomFav(null, "800").Fire();
                NetIMRoomFavorites list = new NetIMRoomFavorites(null);
                list.Fire();
                Assert.Equal(new[] { "800" }, list.Rooms.Select(x => x.Display_Id).ToArray());

                // IMRoomViewModel.UnFavCurrentRoom, then the list again.
                new NetIMRoomUnFav(null, "800").Fire();
                list = new NetIMRoomFavorites(null);
                list.Fire();
                Assert.Empty(list.Rooms);

                SeenRequest fav = server.Seen("/im/room/fav").Single();
                SeenRequest unfav = server.Seen("/im/room/unfav").Single();
                Assert.Equal("POST", fav.Method);
                Assert.Equal("800", HttpUtility.ParseQueryString(fav.Body)["display_id"]);
                Assert.Equal("POST", unfav.Method);
                Assert.Equal("800", HttpUtility.ParseQueryString(unfav.Body)["display_id"]);
            }
        }

        private static TMessage Text(string content)
        {
            return new TMessage { kTIMMsgElemArray = new List<Elem> { new TextElem { kTIMElemType = TIMElemType.TIM_TEXT_ELEM, kTIMTextElemContent = content } } };
        }
    }
}
