/*
 * Tests that drive the game catalogue, a signed-in user's saved games and the game detail service
 * against TestServer. The view models resolve services through the shared SimpleIoc.Default
 * container and DispatcherHelper. Container sets these up, and it checks IsRegistered so that any
 * test may call it again. Update fetches the access token, starts the catalogue load and waits for
 * it to finish. SignedIn puts a new uid on the shared log-in view model, so each run writes its
 * own games.config, and it deletes that file afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using briredor.BLL.Mode;
using briredor.BLL.Model;
using briredor.BLL.NetService;
using briredor.Model;
using briredor.NetService;
using briredor.Tools;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using norlelio.Config;
using norlelio.LocalModel;
using norlelio.ViewModel;
using Xunit;

namespace tests
{
    /// <summary>
    /// The game library through GameListInfoViewModel, the user's own games through UserGamesInfo,
    /// and the node choice through NetGameDetail (the node windows and LocalNodeViewModel hold WPF
    /// types).
    /// </summary>
    public class GamesTests
    {
        /// <summary>
        /// Game 1 is filed under both "hot" and "rpg", which tests the removal of duplicates, and
        /// its search_key lets a search for "lol" find it although its name is "Legends".
        /// </summary>
        private const string Catalogue = "{\"hot\":[{\"id\":\"1\",\"name\":\"Legends\",\"search_key\":\"lol,moba\"},{\"id\":\"2\",\"name\":\"Racer\"}],"
            + "\"rpg\":[{\"id\":\"1\",\"name\":\"Legends\",\"search_key\":\"lol,moba\"},{\"id\":\"3\",\"name\":\"Dungeon\"}]}";

        /// <summary>
        /// ServiceLocator is pointed at SimpleIoc.Default so that the view models' lookups reach
        /// the services registered here.
        /// </summary>
        private static void Container()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            DispatcherHelper.Initialize();
            if (!SimpleIoc.Default.IsRegistered<UserGamesInfo>()) SimpleIoc.Default.Register<UserGamesInfo>();
            if (!SimpleIoc.Default.IsRegistered<UserLoginInfoViewModel>()) SimpleIoc.Default.Register<UserLoginInfoViewModel>();
            if (!SimpleIoc.Default.IsRegistered<GameLiveViewModel>()) SimpleIoc.Default.Register<GameLiveViewModel>();
            if (!SimpleIoc.Default.IsRegistered<WinViewModel>()) SimpleIoc.Default.Register<WinViewModel>();
        }

        /// <summary>
        /// The catalogue load runs on its own, so the spin waits up to 10 s for the state to leave
        /// Loading; Assert.True fails the test if it never does.
        /// </summary>
        private static GameListInfoViewModel Update()
        {
            Container();
            // The client holds its access token from the start.
            new NetAccessToken().Fire();
            GameListInfoViewModel list = new GameListInfoViewModel();
            list.UpdateGameList();
            Assert.True(SpinWait.SpinUntil(() => list.GameSourceState != GameSourceLoadStatus.Loading, 10000));
            return list;
        }

        [Fact]
        public void TheGameListIsFetchedParsedAndSearched()
        {
            // The domestic path gets Catalogue, and every other game-list path gets one game,
            // "Shooter" with id 5, which is what the single foreign result below expects.
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
                TestServer.Answer(200, "ok", r.Path == "/jsAPI/games/domestic" ? Catalogue : "{\"hot\":[{\"id\":\"5\",\"name\":\"Shooter\"}]}"))))
            {
                GameListInfoViewModel list = Update();

                Assert.Equal(GameSourceLoadStatus.Loaded, list.GameSourceState);
                // The categories keep the order they have in the JSON, and every game parsed from
                // the domestic list is marked Inland.
                Assert.Equal(new[] { "hot", "rpg" }, list.InlandGameList.Dic.Keys.ToArray());
                Assert.All(list.InlandGameList.Dic.Values.SelectMany(x => x), g => Assert.Equal(NetworkArea.Inland, g.Area));
                // A game filed under two categories is listed once.
                Assert.Equal(new[] { "1", "2", "3" }, list.SelectGame(NetworkArea.Inland).Select(x => x.ID).ToArray());
                // "LOL" finds only game 1, through its search_key "lol,moba" and regardless of
                // case, because the name "Legends" does not contain it.
                Assert.Equal(new[] { "1" }, list.SelectGame(NetworkArea.Inland, false, null, null, "LOL").Select(x => x.ID).ToArray());
                // Limited to the "rpg" category, "dun" matches "Dungeon" regardless of case and
                // leaves out game 1.
                Assert.Equal(new[] { "3" }, list.SelectGame(NetworkArea.Inland, false, new[] { "rpg" }, null, "dun").Select(x => x.ID).ToArray());
                Assert.Empty(list.SelectGame(NetworkArea.Inland, false, null, null, "no such game"));
                Assert.Equal(NetworkArea.Foreign, list.SelectGame(NetworkArea.Foreign).Single().Area);
            }
        }

        [Fact]
        public void AFailedGameListEndsInTheFailedState()
        {
            // Every request after the token gets code -2000 with no data.
            using (TestServer server = new TestServer(TestServer.WithToken(r => TestServer.Answer(-2000, "busy", null))))
            {
                GameListInfoViewModel list = Update();
                Assert.Equal(GameSourceLoadStatus.Failed, list.GameSourceState);
                // On failure the inland list is left null, not empty.
                Assert.Null(list.InlandGameList);
            }
        }

        [Fact]
        public void MyGamesAreAddedDeletedMovedAndReadBackFromGamesConfig()
        {
            SignedIn(file =>
            {
                UserGamesInfo games = new UserGamesInfo();
                GameInfo a = new GameInfo { ID = "1", Name = "Legends", Area = NetworkArea.Inland };
                GameInfo b = new GameInfo { ID = "2", Name = "Racer", Area = NetworkArea.Foreign };
                GameInfo c = new GameInfo { ID = "3", Name = "Dungeon", Area = NetworkArea.Foreign, IsConsoleGame = true };

                // Each added game goes to the front, so after a, b and c the order is 3, 2, 1.
                games.AddLocalGameInfo(a);
                games.AddLocalGameInfo(b);
                games.AddLocalGameInfo(c);
                Assert.True(a.IsExists);
                Assert.Equal(new[] { "3", "2", "1" }, games.LocalGames.Select(x => x.ID).ToArray());

                // Deleting b clears its IsExists flag, and moving a takes it from last to first:
                // 3, 1 becomes 1, 3.
                games.DeleteLocalGameInfo(b);
                Assert.False(b.IsExists);
                games.MoveLocalGameInfo(a);
                Assert.Equal(new[] { "1", "3" }, games.LocalGames.Select(x => x.ID).ToArray());

                // A fresh instance reading the same user's file sees the same order, areas and
                // console flag, so each change above must have been saved.
                UserGamesInfo again = new UserGamesInfo();
                again.LoadLocalGames();
                Assert.Equal(new[] { "1", "3" }, again.LocalGames.Select(x => x.ID).ToArray());
                Assert.Equal(new[] { NetworkArea.Inland, NetworkArea.Foreign }, again.LocalGames.Select(x => x.Area).ToArray());
                Assert.True(again.LocalGames[1].IsConsoleGame);
            });
        }

        [Fact]
        public void ReloadingAnEmptySavedListEmptiesThePagesToo()
        {
            SignedIn(file =>
            {
                UserGamesInfo games = new UserGamesInfo();
                games.AddLocalGameInfo(new GameInfo { ID = "1", Name = "Legends", Area = NetworkArea.Inland });
                Assert.Single(games.LocalPageSource);

                // Signed in again, the saved list is empty.
                SerializationHelper.SerializationDataToFile(new List<LocalGames>(), file);
                // Reloading and then synchronising must empty both the game source and the pages.
                games.LoadLocalGames();
                games.SynchronizationLoadUserLocalGames();
                Assert.Empty(games.LocalGameInfoSource);
                Assert.Empty(games.LocalPageSource);
            });
        }

        /// <summary>
        /// Runs body for a new signed-in user, with the game server answering every call, and
        /// deletes that user's games.config afterwards.
        /// </summary>
        private static void SignedIn(Action<string> body)
        {
            Container();
            // The GUID makes the uid, and with it the config folder, new for each run, so no
            // earlier games leak in.
            string uid = "games-test-" + Guid.NewGuid().ToString("N");
            ViewModelLocator.UserLogInfo.UserInfo = new UserInfo { UID = uid };
            // The path is the config folder, then the uid, then games.config, joined with
            // backslashes.
            string file = $"{ConfigHelper.GetConfigPath()}\\{uid}\\games.config";
            // Every call after the token is answered with code 200 and an empty object.
            using (TestServer server = new TestServer(TestServer.WithToken(r => TestServer.Answer(200, "ok", "{}"))))
            {
                try
                {
                    body(file);
                }
                finally
                {
                    // The finally block removes the file even when the body's asserts fail.
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// There are two areas, and only the first has a src_id. There are three nodes: A and A2
        /// share an IP but differ in is_real, and only A has a udp_port.
        /// </summary>
        private const string Detail = "{\"usage_type\":\"vip\",\"shortcut_name\":\"Legends\",\"ss_conf\":{\"server\":\"127.0.0.1\"},"
            + "\"areas\":[{\"server_id\":\"11\",\"server_name\":\"East\",\"src_id\":\"5\"},{\"server_id\":\"12\",\"server_name\":\"West\"}],"
            + "\"nodes\":[{\"name\":\"A\",\"ip\":\"127.0.0.2\",\"is_real\":\"real\",\"udp_port\":\"7000\"},{\"name\":\"B\",\"ip\":\"127.0.0.3\",\"is_real\":\"real\"},"
            + "{\"name\":\"A2\",\"ip\":\"127.0.0.2\",\"is_real\":\"virtual\"}]}";

        [Fact]
        public void ANodeChoiceComesFromAGameDetailWithAreasAndNodes()
        {
            using (TestServer server = new TestServer(TestServer.WithToken(r => TestServer.Answer(200, "ok", Detail))))
            {
                // An inland game: the areas come first (server "0"), then the nodes of the chosen area.
                NetGameDetail areas = new NetGameDetail(null, "1", "0", "0", NetModeType.Auto);
                areas.Fire();
                Assert.Equal(new[] { "East", "West" }, areas.GameAreaList.Select(x => x.ServerName).ToArray());
                GameAreaInfo area = areas.GameAreaList[0];

                // The chosen area's server and src ids go into the query, and KKWFP mode is sent
                // as mode=1.
                NetGameDetail detail = new NetGameDetail(null, "1", area.ServerID, area.SrcID, NetModeType.KKWFP);
                detail.Fire();
                string query = server.Seen("/jsAPI/games/detail").Last().Query;
                Assert.Contains("game_id=1", query);
                Assert.Contains("server_id=11", query);
                Assert.Contains("src_id=5", query);
                Assert.Contains("mode=1", query);
                Assert.Equal(Usage_Type.VIP, detail.GetUsage_Type());
                Assert.Equal("Legends", detail.Shortcut_Name);
                Assert.Contains("127.0.0.1", detail.SS_Conf);

                // The nodes keep their JSON order, and A2 is kept even though its IP repeats A's.
                Assert.Equal(new[] { "A", "B", "A2" }, detail.GameNodeList.List.Select(x => x.Name).ToArray());
                Assert.Equal(new[] { "real", "real", "virtual" }, detail.GameNodeList.List.Select(x => x.Is_Real).ToArray());
                Assert.Equal("7000", detail.GameNodeList.List[0].Udp_Port);

                // A foreign game asks by operator.
                NetGameDetail foreign = new NetGameDetail(null, "2", NetModeType.TAP, 3);
                foreign.Fire();
                query = server.Seen("/jsAPI/games/detail").Last().Query;
                Assert.Contains("operator_type=3", query);
                Assert.Contains("mode=3", query);
            }
        }

        [Fact]
        public void ADetailWithNoNodesIsReportedAsSuch()
        {
            // Matching "game_id=1&" with the ampersand keeps ids such as 12 from matching, and it
            // expects more parameters after game_id. Game 1 gets empty lists, and every other game
            // gets code -2000.
            using (TestServer server = new TestServer(TestServer.WithToken(r =>
                r.Query.Contains("game_id=1&") ? TestServer.Answer(200, "ok", "{\"nodes\":[],\"areas\":[]}") : TestServer.Answer(-2000, "no line for this game", null))))
            {
                NetGameDetail empty = new NetGameDetail(null, "1", NetModeType.WFP, 0);
                empty.Fire();
                // Empty lists still give code 200 and an empty node list, not null.
                Assert.Equal(200, (int)empty.Code.Value);
                Assert.Empty(empty.GameNodeList.List);

                NetGameDetail refused = new NetGameDetail(null, "2", NetModeType.WFP, 0);
                refused.Fire();
                // The server's code and message are carried through, and no node list is created.
                Assert.Equal(-2000, (int)refused.Code.Value);
                Assert.Equal("no line for this game", refused.Message);
                Assert.Null(refused.GameNodeList);
            }
        }
    }
}
