/*
 * Keeps a cache that maps game IDs to live lists and reflects it onto the user's local games as
 * IsLive flags. UpdataLive replaces the whole cache with results for the user's foreign-area local
 * games. AddLive fetches results for the given IDs when any of them is missing and merges them in.
 * Both do the network call on a background task and then call RefreshLocalGameInfo, which sets the
 * flags on the UI thread. GetGameLive returns an empty map on any non-Ok code, and an empty result
 * leaves the cache unchanged.
 */
using GalaSoft.MvvmLight.Threading;
using briredor.BLL.Mode;
using briredor.BLL.NetService;
using briredor.Model;
using briredor.NetService;
using briredor.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace norlelio.ViewModel
{
    public class GameLiveViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Keyed by game ID. The continuations replace it as a whole, while GetGameLiveInfo writes
        /// single entries into it.
        /// </summary>
        Dictionary<string, List<LiveInfo>> Lives = new Dictionary<string, List<LiveInfo>>();

        public GameLiveViewModel()
        {
        }

        public void UpdataLive()
        {
            Task.Factory.StartNew(() =>
             {
                 try
                 {
                     // With no local games, the task skips the request and returns an empty map.
                     if (ViewModelLocator.UserGamesInfo.LocalGameInfoSource.Count > 0)
                         return GetGameLive(ViewModelLocator.UserGamesInfo.LocalGameInfoSource?.Where(x => x.Area == NetworkArea.Foreign).ToList().ConvertAll(g => g.ID));
                 }
                 catch (Exception ex)
                 {
                     ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name, GlobalErrorType.File, true);

                 }
                 return new Dictionary<string, List<LiveInfo>>();
             })?.ContinueWith((Task<Dictionary<string, List<LiveInfo>>> res) =>
             {
                 try
                 {
                     // An empty result, whether from an error, no games or a failed request, keeps
                     // the previous cache and flags.
                     if (res.Result.Count > 0)
                     {
                         Lives = res.Result;
                         RefreshLocalGameInfo();
                     }
                 }
                 catch (Exception ex)
                 {
                     ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name, GlobalErrorType.File, true);

                 }
             });
        }

        /// <summary>
        /// If at least one ID is missing from the cache, the request covers all the given IDs, not
        /// only the missing ones. For example, with ids {"1","2"} where only "1" is cached, both
        /// are fetched.
        /// </summary>
        public void AddLive(List<string> ids)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    List<string> uncachedIds = new List<string>();
                    ids.ForEach(x =>
                    {
                        List<LiveInfo> li;
                        Lives.TryGetValue(x, out li);
                        // TryGetValue leaves li null both when the key is absent and when the
                        // stored list is null, so either case counts as uncached.
                        if (li == null)
                            uncachedIds.Add(x);
                    });
                    return uncachedIds.Count > 0 ? GetGameLive(ids) : new Dictionary<string, List<LiveInfo>>();
                }
                catch (Exception ex)
                {
                    ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name, GlobalErrorType.File, true);
                    return new Dictionary<string, List<LiveInfo>>();

                }
            })?.ContinueWith((Task<Dictionary<string, List<LiveInfo>>> res) =>
            {
                try
                {
                    if (res.Result.Count > 0)
                    {
                        // The cache that others may be reading is never changed: a copy is
                        // changed and then replaces it.
                        var lives = new Dictionary<string, List<LiveInfo>>(Lives);
                        res.Result.ToList().ForEach(x =>
                        {
                            // Removing the fetched keys first stops ToDictionary from throwing on
                            // duplicate keys, and it lets the fresh lists replace the cached ones.
                            lives.Remove(x.Key);
                        });
                        Lives = lives.Concat(res.Result).ToDictionary(k => k.Key, v => v.Value);
                        RefreshLocalGameInfo();
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.ErrorPutting(ex, ex.TargetSite.Name, GlobalErrorType.File, true);

                }
            });
        }


        /// <summary>
        /// IsLive becomes true only when the game's ID is cached with a non-null list; every other
        /// local game gets false.
        /// </summary>
        void RefreshLocalGameInfo()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ViewModelLocator.UserGamesInfo.LocalGameInfoSource.ToList().ForEach(g =>
                {
                    List<LiveInfo> li;
                    if (Lives.TryGetValue(g.ID, out li))
                    {
                        if (li != null)
                            g.IsLive = true;
                        else
                            g.IsLive = false;
                    }
                    else
                        g.IsLive = false;
                });
            });
        }

        Dictionary<string, List<LiveInfo>> GetGameLive(List<string> ids)
        {
            var net = new NetLives(ViewModelLocator.UserLogInfo.UserInfo.Token, ids);
            net.Fire();

            // Any code other than Ok yields an empty map, which callers treat as nothing to apply.
            if (net.Code.Value == NetCodeValue.Ok)
                return net.Lives;
            else
                return new Dictionary<string, List<LiveInfo>>();
        }

        /// <summary>
        /// Returns the first entry of the game's cached list, or null when the ID is not cached.
        /// With chace false, the game is fetched first.
        /// </summary>
        public LiveInfo GetGameLiveInfo(string gameid, bool chace = true)
        {
            List<LiveInfo> li = new List<LiveInfo>();
            // A non-empty fetch is stored in the cache and returned; an empty fetch falls back to
            // whatever the cache holds.
            if (!chace)
            {
                var res = GetGameLive(new List<string>() { gameid });
                if (res.Count > 0)
                {
                    li = res[gameid];
                    Lives[gameid] = li;
                    return li?.First();
                }
            }
            Lives.TryGetValue(gameid, out li);
            return li?.First();
        }
    }
}
