using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace briredor.Tools
{
    /// <summary>
    /// The client's open windows, one per key (the names in the client's WindowsResources). A
    /// window shown here is owned by the window registered under the parent key.
    /// </summary>
    public static class WindowManagementHelper
    {
        private static readonly Dictionary<string, Window> Windows = new Dictionary<string, Window>();

        private static T OnUI<T>(Func<T> func)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                return func();
            return dispatcher.Invoke(func);
        }

        public static void AddWin<T>(T win, string key) where T : Window
        {
            lock (Windows)
            {
                Windows[key] = win;
            }
        }

        /// <summary>
        /// Takes the window out of every key it is registered under.
        /// </summary>
        public static void RemoveWin<T>(T win) where T : Window
        {
            lock (Windows)
            {
                foreach (var key in Windows.Where(x => x.Value == win).Select(x => x.Key).ToList())
                {
                    Windows.Remove(key);
                }
            }
        }

        /// <summary>
        /// The window registered under key, or null when there is none of type T.
        /// </summary>
        public static T GetWin<T>(string key) where T : Window
        {
            lock (Windows)
            {
                Windows.TryGetValue(key ?? string.Empty, out Window win);
                return win as T;
            }
        }

        /// <summary>
        /// Shows the window of key, making it when there is none of type T yet. A non-null
        /// dataContext becomes its DataContext; with isOwned the window of parentKey owns it.
        /// </summary>
        public static T WinShow<T>(string key, string parentKey = "", bool isOwned = true, object dataContext = null) where T : Window, new()
        {
            return OnUI(() =>
            {
                T win = GetWin<T>(key);
                if (win == null)
                {
                    win = new T();
                    AddWin(win, key);
                    win.Closed += (s, e) => RemoveWin(win);
                }
                if (dataContext != null)
                {
                    win.DataContext = dataContext;
                }
                Window parent = GetWin<Window>(parentKey);
                if (isOwned && parent != null && parent != win && parent.IsLoaded)
                {
                    win.Owner = parent;
                }
                win.Show();
                win.Activate();
                return win;
            });
        }

        /// <summary>
        /// Shows a new T as a dialog over the active window with dataContext, and hands back the
        /// DataContext when the dialog has closed (the view model holds the answer).
        /// </summary>
        public static object MessageBox<T>(string key, object dataContext) where T : Window, new()
        {
            return OnUI(() =>
            {
                T win = new T();
                win.DataContext = dataContext;
                Window owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive && x != win)
                               ?? Application.Current?.MainWindow;
                if (owner != null && owner.IsVisible)
                {
                    win.Owner = owner;
                }
                AddWin(win, key);
                try
                {
                    win.ShowDialog();
                }
                finally
                {
                    RemoveWin(win);
                }
                return win.DataContext;
            });
        }

        /// <summary>
        /// Closes the window registered under key, if there is one.
        /// </summary>
        public static void WinClose(string key)
        {
            OnUI(() =>
            {
                Window win = GetWin<Window>(key);
                if (win != null)
                {
                    RemoveWin(win);
                    win.Close();
                }
                return true;
            });
        }

        /// <summary>
        /// Hides every registered window and the window given (the one that asked for the exit).
        /// </summary>
        public static void HideAll(object sender)
        {
            OnUI(() =>
            {
                List<Window> all;
                lock (Windows)
                {
                    all = Windows.Values.Distinct().ToList();
                }
                if (sender is Window win && !all.Contains(win))
                {
                    all.Add(win);
                }
                foreach (var item in all)
                {
                    item.Hide();
                }
                return true;
            });
        }

        /// <summary>
        /// Closes every registered window but the one given (which is closing already) and
        /// forgets them all.
        /// </summary>
        public static void Dispose(object sender)
        {
            OnUI(() =>
            {
                List<Window> all;
                lock (Windows)
                {
                    all = Windows.Values.Distinct().ToList();
                    Windows.Clear();
                }
                foreach (var item in all.Where(x => x != sender))
                {
                    item.Close();
                }
                return true;
            });
        }
    }
}
