/*
 * Tests the voice halls and rooms one level below their view models. Two tests call TIMClient
 * directly after ImLogin, hook a static TIMGlobal event and unhook it in a finally block. Four
 * tests run the Net* request classes against a TestServer whose handler routes on request path and
 * query. Answers are built with Room, and captured locals (a password, a favourites set) carry
 * what one request writes into a later answer. Every assertion reads results right after Fire or a
 * TIMClient call returns, so those results must already be in place by then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using briredor.BLL.NetService;
using briredor.NetService;
using TIMSDK;
using TIMSDK.API.Core.Command;
using TIMSDK.Core.Client;
using TIMSDK.Enum;
using TIMSDK.Model;
using Xunit;

namespace tests
{
    /// <summary>
    /// The voice halls and rooms through the services their view models call. TIMAudioViewModel,
    /// HallViewModel and IMRoomViewModel hold WPF-typed fields, so Mono can't load them.
    /// </summary>
    public class VoiceTests
    {
        /// <summary>
        /// Builds one room's JSON by plain concatenation, with id and display_id both set to
        /// displayId. Values are not escaped, so the arguments must hold no quotes or backslashes.
        /// A null pass concatenates as an empty join_pass. For example, Room("802", "r802", "1234")
        /// yields a room whose im_roomid is "r802" and join_pass is "1234".
        /// </summary>
        private static string Room(string displayId, string imRoomId, string pass)
        {
            return "{\"id\":\"" + displayId + "\",\"uid\":\"owner\",\"hall_id\":\"1\",\"title\":\"Room " + displayId + "\",\"display_id\":\"" + displayId
                + "\",\"user_limit\":\"10\",\"im_roomid\":\"" + imRoomId + "\",\"join_pass\":\"" + pass + "\"}";
        }

        /// <summary>
        /// TIMAudioViewModel.InitTIM and InitIMInfo: the IM service set up and the user logged in.
        /// </summary>
        private static void ImLogin(string user)
        {
            TIMClient.IMInit(0, new SdKConfig());
            TIMGlobal.RegisterTIMCallBack();
            // The login callback is null, so the login result is not checked here.
            TIMClient.IMLogin(user, "sig", null);
        }

        /// <summary>
        /// IMRoomViewModel.SendMsg adds its own copy to the room's messages, then sends through
        /// TIMAudioViewModel.SendIMMsg, whose receive handler adds what comes in for the room. Neither
        /// loads under Mono, so this goes one level down, to the TIMClient calls they make.
        /// </summary>
        [Fact]
        public void AMessageSentInARoomIsInItsMessagesOnce()
        {
            ImLogin("u1");
            TIMClient.IMGroupJoin("room1", "", null);
            List<TMessage> messages = new List<TMessage>();
            // Only messages for conversation room1 are kept, so traffic from other conversations
            // can't change the count.
            EventHandler<TIMAddRecvNewMsgArgs> received = (s, e) => messages.AddRange(e.MsgArray.Where(m => m.kTIMMsgConvId == "room1"));
            TIMGlobal.TIMAddRecvNewMsgChangedHandler += received;
            try
            {
                TMessage msg = new TMessage { kTIMMsgElemArray = new List<Elem> { new TextElem { kTIMElemType = TIMElemType.TIM_TEXT_ELEM, kTIMTextElemContent = "hi" } } };
                // The local copy goes in before sending, as SendMsg does. If the receive handler
                // also delivered the sent message, Assert.Single would see two.
                messages.Add(msg);
                // Starts at -1 so that a callback that never ran can't pass as success code 0.
                int code = -1;
                TIMClient.IMMsgSendNewMsg("room1", TIMConvType.TIM_GROUP, msg, r => code = r.code);
                Assert.Equal(0, code);
                Assert.Single(messages);
            }
            finally
            {
                // The event is static, so leaving the handler attached would let it keep
                // collecting messages in later tests.
                TIMGlobal.TIMAddRecvNewMsgChangedHandler -= received;
            }
        }

        /// <summary>
        /// HallViewModel's join: once joined, GetHallUsers and GetHallUserInfo take the members'
        /// profiles as the member list. The join tip has no sender, so TIMAudioViewModel.CheckUsersInfo
        /// finds none and calls GetHallUserInfo with an empty list. The view models don't load under
        /// Mono, so this goes one level down, to the TIMClient calls they make.
        /// </summary>
        [Fact]
        public void JoiningAHallKeepsItsMemberListWhenTheJoinTipHasNoSender()
        {
            ImLogin("u2");
            List<string> members = null;
            // Stands in for GetHallUserInfo. On code 0 it replaces members with the returned
            // identifiers; on any other code members keeps its last value.
            Action<List<string>> getHallUserInfo = ids => TIMClient.IMProfileGetUserProfileList(new GetProfileListParam { kTIMFriendShipGetProfileListParamIdentifierArray = ids }, u =>
            {
                if (u.code == 0) members = u.UserProfiles.Select(x => x.kTIMUserProfileIdentifier).ToList();
            });
            // The tip handler passes an empty id list, as CheckUsersInfo does for a tip with no
            // sender. The test only passes if that request doesn't overwrite the list taken after
            // the join.
            EventHandler<TIMGroupTipsEventArgs> tip = (s, e) => getHallUserInfo(new List<string>());
            TIMGlobal.TIMGroupTipsEventHandler += tip;
            try
            {
                // The nested callbacks fix the order: join, then fetch hall1's member list, then
                // fetch the profiles for those member ids.
                TIMClient.IMGroupJoin("hall1", "", j => TIMClient.IMGroupGetMemberInfoList(new GroupGetMemberInfoListParam { kTIMGroupGetMemberInfoListParamGroupId = "hall1" },
                    g => getHallUserInfo(g.GroupGetMemberInfoListResult.kTIMGroupGetMemberInfoListResultInfoArray.Select(x => x.kTIMGroupMemberInfoIdentifier).ToList())));
                Assert.Equal(new[] { "u2" }, members);
            }
            finally
            {
                TIMGlobal.TIMGroupTipsEventHandler -= tip;
            }
        }

        [Fact]
        public void HallsAreFetchedPageByPageAndAHallsRoomsParsed()
        {
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                // The first hall page is picked by a query holding "page=0"; any other page gets
                // the last page, with has_next false.
                if (r.Path == "/im/hall/list")
                    return r.Query.Contains("page=0")
                        ? TestServer.Answer(200, "ok", "{\"halls\":[{\"id\":\"1\",\"title\":\"Racing Hall\",\"im_roomid\":\"g1\"},{\"id\":\"2\",\"title\":\"Chat\",\"im_roomid\":\"g2\"}],\"has_next\":true}")
                        : TestServer.Answer(200, "ok", "{\"halls\":[{\"id\":\"3\",\"title\":\"racing club\",\"im_roomid\":\"g3\"}],\"has_next\":false}");
                // The trailing "&" keeps hall_id=10 and the like from matching, and needs hall_id
                // not to be the query's last parameter. Every unmatched request, including hall
                // 9's room list, gets code -2000 with null data.
                if (r.Path == "/im/room/list" && r.Query.Contains("hall_id=1&"))
                    return TestServer.Answer(200, "ok", "{\"rooms\":[" + Room("801", "r801", "") + "," + Room("802", "r802", "1234") + "],\"has_next\":false}");
                return TestServer.Answer(-2000, "no such hall", null);
            })))
            {
                // The third argument selects the page requested. Page 0 lands in the page=0 branch
                // and expects two halls with more to follow.
                NetIMHalls first = new NetIMHalls(null, "", 0, 1500);
                first.Fire();
                Assert.True(first.Has_Next);
                Assert.Equal(new[] { "1", "2" }, first.Halls.Select(x => x.ID).ToArray());
                Assert.Equal("g1", first.Halls[0].Im_Roomid);
                NetIMHalls last = new NetIMHalls(null, "", 1, 1500);
                last.Fire();
                Assert.False(last.Has_Next);
                Assert.Equal("racing club", last.Halls.Single().Title);

                NetIMRooms rooms = new NetIMRooms(null, "1", 0, 1500);
                rooms.Fire();
                Assert.False(rooms.Has_Next);
                Assert.Equal(new[] { "801", "802" }, rooms.Rooms.Select(x => x.Display_Id).ToArray());
                Assert.Equal("r802", rooms.Rooms[1].IM_RoomId);
                Assert.Equal("1234", rooms.Rooms[1].Join_Pass);

                // Hall 9 falls through to the -2000 answer. The test expects a non-Ok code and
                // Rooms left null rather than an empty list.
                NetIMRooms refused = new NetIMRooms(null, "9", 0, 1500);
                refused.Fire();
                Assert.NotEqual(NetCodeValue.Ok, refused.Code.Value);
                Assert.Null(refused.Rooms);
            }
        }

        [Fact]
        public void APasswordSetByTheOwnerComesBackInTheRoomInfo()
        {
            // Stays null until set_pass arrives, so an info request made before it would report an
            // empty join_pass.
            string pass = null;
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                if (r.Path == "/im/room/set_pass")
                {
                    // The password is read from the form-encoded body, not the query.
                    pass = HttpUtility.ParseQueryString(r.Body)["pass"];
                    return TestServer.Answer(200, "ok", "{}");
                }
                if (r.Path == "/im/room/info" && r.Query.Contains("display_id=800"))
                    return TestServer.Answer(200, "ok", "{\"room\":" + Room("800", "r800", pass) + "}");
                return TestServer.Answer(-2000, "no such room", null);
            })))
            {
                NetIMSetPass setPass = new NetIMSetPass(null, "800", "1234");
                setPass.Fire();
                Assert.Equal(NetCodeValue.Ok, setPass.Code.Value);
                // Seen returns the requests made to a path; Single also checks that set_pass was
                // sent exactly once.
                Assert.Equal("800", HttpUtility.ParseQueryString(server.Seen("/im/room/set_pass").Single().Body)["display_id"]);

                NetIMRoomInfo info = new NetIMRoomInfo(null, "800");
                info.Fire();
                Assert.Equal("1234", info.IMRommInfo.Join_Pass);
                Assert.Equal("r800", info.IMRommInfo.IM_RoomId);
                Assert.Equal("owner", info.IMRommInfo.Uid);
            }
        }

        [Fact]
        public void ARoomFavouritedThenUnfavouritedLeavesTheFavouritesAsTheServerKeepsThem()
        {
            // A set, so favouriting the same room twice keeps a single entry.
            HashSet<string> favourites = new HashSet<string>();
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
            {
                // fav and unfav both fall through to the plain ok answer at the end of the
                // handler.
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
                new NetIMRoomFav(null, "800").Fire();
                NetIMRoomFavorites list = new NetIMRoomFavorites(null);
                list.Fire();
                Assert.Equal(new[] { "800" }, list.Rooms.Select(x => x.Display_Id).ToArray());

                new NetIMRoomUnFav(null, "800").Fire();
                list = new NetIMRoomFavorites(null);
                list.Fire();
                Assert.Empty(list.Rooms);

                // Checks that each of fav and unfav was called exactly once, with display_id 800
                // in the form body.
                Assert.Equal("800", HttpUtility.ParseQueryString(server.Seen("/im/room/fav").Single().Body)["display_id"]);
                Assert.Equal("800", HttpUtility.ParseQueryString(server.Seen("/im/room/unfav").Single().Body)["display_id"]);
            }
        }
    }
}
