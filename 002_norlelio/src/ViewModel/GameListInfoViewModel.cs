/*
 * Holds three game catalogues (inland, foreign and console), loads them on a background thread and
 * answers filtered queries over them. UpdateGameList fetches the catalogues and publishes them
 * together with a load state. SelectGame calls GetKeyGamelist to merge the chosen catalogue's
 * keyed lists, then narrows the result by platform and search text and marks each game found among
 * the user's local games. After each load attempt a "usergamesupdate" message is sent on the UI
 * thread so listeners can query again. A query against a catalogue that has not been loaded yet
 * returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using briredor.BLL.Mode;
using briredor.BLL.NetService;
using briredor.NetService;
using briredor.Extension;
using GalaSoft.MvvmLight.Threading;
using norlelio.LocalModel;
using GalaSoft.MvvmLight.Messaging;
using System.Threading;
using System.Windows;
using norlelio.Comparer;

namespace norlelio.ViewModel
{
    public class GameListInfoViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Starts as Loading, so views show loading until the first UpdateGameList run finishes.
        /// </summary>
        private GameSourceLoadStatus _GameSourceState = GameSourceLoadStatus.Loading;
        public GameSourceLoadStatus GameSourceState
        {
            get { return _GameSourceState; }
            set { Set(() => this.GameSourceState, ref this._GameSourceState, value); }
        }

        /// <summary>
        /// Each catalogue exposes Dic, which maps a key to a list of games; the console catalogue
        /// is only assigned when running on Windows 10.
        /// </summary>
        private GameList _InlandGameList;
        private GameList _ForeignGameList;
        private GameList _ConsoleGameList;
        public GameList InlandGameList
        {
            get { return _InlandGameList; }
            set { Set(() => this.InlandGameList, ref this._InlandGameList, value); }
        }
        public GameList ForeignGameList
        {
            get { return _ForeignGameList; }
            set { Set(() => this.ForeignGameList, ref this._ForeignGameList, value); }
        }
        public GameList ConsoleGameList
        {
            get { return _ConsoleGameList; }
            set { Set(() => this.ConsoleGameList, ref this._ConsoleGameList, value); }
        }

        public GameListInfoViewModel()
        {
        }
        /// <summary>
        /// True when a network token is already present; it is checked only at the start of a
        /// background load.
        /// </summary>
        bool InitToken()
        {
            return NetAccessToken.NetToken != null;
        }
        /// <summary>
        /// A null platform means no platform filter, and blank search text means no text filter.
        /// For example, key {"a"} with platform {"PC"} keeps only the games listed under "a" whose
        /// Platform is exactly "PC".
        /// </summary>
        public List<GameInfo> SelectGame(NetworkArea type = NetworkArea.Foreign, bool isconsole = false, string[] key = null, string[] platform = null, string searchkey = "")
        {
            var gamelist = new List<GameInfo>();

            if (platform != null)
            {
                gamelist = GetKeyGamelist(key, type, isconsole)?.Where(x => platform.ToList().Exists(p => p == x.Platform))?.ToList();
            }
            else
                gamelist = GetKeyGamelist(key, type, isconsole);

            if (!string.IsNullOrWhiteSpace(searchkey))
            {
                // A game matches when any of its search keys contains the text, ignoring case.
                gamelist = gamelist.FindAll(x => x.SearchKeyArray.Any(d => d.ContainsEx(searchkey, StringComparison.OrdinalIgnoreCase)));
            }
            // A game counts as local only when both its ID and its Area match an entry in
            // LocalGames.
            gamelist.ForEach(x =>
            {
                x.IsExists = ViewModelLocator.UserGamesInfo.LocalGames.Exists(l => l.ID == x.ID && l.Area == x.Area);
            });

            return gamelist;
        }

        /// <summary>
        /// A Foreign area with isconsole picks the console catalogue, a Foreign area without it
        /// picks the foreign one, and any other area picks the inland one, so isconsole has no
        /// effect outside Foreign. A null key merges every list in the catalogue; otherwise only
        /// the lists under the given keys are merged.
        /// </summary>
        public List<GameInfo> GetKeyGamelist(string[] key = null, NetworkArea type = NetworkArea.Foreign, bool isconsole = false)
        {
            var listtemp = new List<GameInfo>();
            var catalogue = type == NetworkArea.Foreign ? isconsole ? ConsoleGameList?.Dic : ForeignGameList?.Dic : InlandGameList?.Dic;

            if (catalogue == null)
                return listtemp;

            if (key == null) //no key
            {
                foreach (var list in catalogue.Select(val => val.Value).ToList())
                {
                    // Union with GameInfComparer drops games the comparer treats as equal, so a
                    // game listed under several keys appears once, in its first-seen position.
                    listtemp = listtemp.Union(list, new GameInfComparer()).ToList();
                }
            }
            else //has key
            {
                // When none of the given keys exist in the catalogue, the result is empty.
                if (catalogue == null || !catalogue.Any(x => key.ToList().Exists(k => k == x.Key)))
                    return new List<GameInfo>();
                var selected = new Dictionary<string, List<GameInfo>>();
                // A missing key yields the default pair, whose Key is null, so it is skipped; a
                // repeated key writes the same slot, so its list is merged only once.
                key.ToList().ForEach(k =>
                {
                    var entry = catalogue.FirstOrDefault(x => x.Key == k);
                    if (entry.Key != null)
                        selected[entry.Key] = entry.Value;
                });

                selected?.Where(x => key.ToList().Exists(k => k == x.Key))
                   ?.ToList()
                   .ForEach(d =>
                   {
                       listtemp = listtemp?.Union(d.Value, new GameInfComparer()).ToList();
                   });
            }

            return listtemp;
        }
        /// <summary>
        /// Sets Loading on the caller's thread, then runs the fetches one after another on a new
        /// thread. The state becomes Failed if the inland or foreign list is null; otherwise both
        /// lists are stored and the state becomes Loaded.
        /// </summary>
        public void UpdateGameList()
        {
            GameSourceState = GameSourceLoadStatus.Loading;

            new Thread(() =>
            {
                //token
                if (!InitToken())
                {
                    // Without a token, listeners get an early notice while the state stays
                    // Loading, and loading still continues below.
                    GameSourceState = GameSourceLoadStatus.Loading;
                    DispatcherHelper.CheckBeginInvokeOnUI(() => { Messenger.Default.Send<object>(this, "usergamesupdate"); });
                }

                var inlandnet = new NetGameList(null, area: NetworkArea.Inland);
                var foreignnet = new NetGameList(null, area: NetworkArea.Foreign);
                var consolenet = new NetConsoleGameList(null);

                inlandnet.Fire();
                foreignnet.Fire();
                
                // The console list is fetched only on Windows 10.
                if (ViewModelLocator.WinView.IsWin10)
                consolenet.Fire();

                // The console result is not part of this check, so a missing console list does not
                // mark the load as Failed.
                if (inlandnet.GameList == null || foreignnet.GameList == null)
                {
                    GameSourceState = GameSourceLoadStatus.Failed;
                }
                else
                {
                    InlandGameList = inlandnet.GameList;
                    ForeignGameList = foreignnet.GameList;
                    if (ViewModelLocator.WinView.IsWin10)
                        ConsoleGameList = consolenet.GameList;
                    GameSourceState = GameSourceLoadStatus.Loaded;
                }

                // Sent after either outcome so listeners can read GameSourceState and the lists.
                DispatcherHelper.CheckBeginInvokeOnUI(() => { Messenger.Default.Send<object>(this, "usergamesupdate"); });


            }).Start();

        }


    }

}
