/*
 * Lets the user choose the local launch path for one game and stores it in the user's local game
 * list. When DataContext becomes a GameInfo, the handler keeps it in gameinfo and fills
 * GameLocalPath from the saved entry or a default. The browse command can then replace that path
 * through a file dialog, reading the target out of .url files. Submit writes the path to the
 * matching LocalGames entry and saves. The three commands are created and added to CommandBindings
 * before InitializeComponent, so they already exist when the XAML loads.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Input;
using norlelio.ViewModel;
using briredor.Tools;
using Microsoft.Win32;
using GalaSoft.MvvmLight.Command;
using briredor.BLL.Mode;

namespace norlelio
{
    /// <summary>
    /// 游戏路径设置窗口
    /// </summary>
    public partial class GamePathSetWin
    {
        /// <summary>
        /// Holds the path the window shows and edits; it starts as an empty string until
        /// DataContext is set.
        /// </summary>
        public static readonly DependencyProperty GameLocalPathProperty =
            DependencyProperty.Register("GameLocalPath", typeof (string), typeof (GamePathSetWin),
                new PropertyMetadata(string.Empty));

        public string GameLocalPath
        {
            get { return (string) GetValue(GameLocalPathProperty); }
            set { SetValue(GameLocalPathProperty, value); }
        }

        /// <summary>
        /// 确认
        /// </summary>
        public RelayCommand SubmitCommand { get; set; }

        /// <summary>
        /// 取消
        /// </summary>
        public RelayCommand CleanupCommand { get; set; }

        /// <summary>
        /// 选择本地路径
        /// </summary>
        public RelayCommand SetLocalPathCommand { get; set; }


        public GamePathSetWin()
        {
            CommandBindings.Add(
                new CommandBinding(SubmitCommand = new RelayCommand(Submit)));
            CommandBindings.Add(
                new CommandBinding(CleanupCommand = new RelayCommand(Cleanup)));
            CommandBindings.Add(
                new CommandBinding(SetLocalPathCommand = new RelayCommand(SetLocalPath)));

            InitializeComponent();

            DataContextChanged += GamePathSetWin_DataContextChanged;
        }

        private void SetLocalPath()
        {
            try
            {
                var openfile = new OpenFileDialog
                {
                    Title = "设置路径"
                };

                // The dialog opens in the folder of the current path, or on the desktop when no
                // path is set yet.
                var dirpath = string.IsNullOrWhiteSpace(GameLocalPath)
                    ? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
                    : Path.GetDirectoryName(GameLocalPath);

                // If that folder does not exist, the dialog starts at c:\ instead.
                openfile.InitialDirectory = Directory.Exists(dirpath) ? dirpath : "c:\\";

                // One filter entry shows executables, shortcuts and internet shortcuts together.
                openfile.Filter = "(*.exe,*.lnk,*.url)|*.lnk;*.url;*.exe";                

                openfile.RestoreDirectory = false;
                // With DereferenceLinks off, picking a .lnk returns the .lnk file itself rather
                // than its target.
                openfile.DereferenceLinks = false;

                var result = openfile.ShowDialog();

                if (result == true)
                {
                    // The comparison is case-sensitive, so a file ending in ".URL" takes the else
                    // branch and its own path is stored.
                    if (Path.GetExtension(openfile.FileName) == ".url")
                    {
                        // Reads the URL key of the InternetShortcut section; if that is blank, the
                        // .url file path is kept instead.
                        var urlcontent = new InIConfingHelper(openfile.FileName).ReadValue("InternetShortcut","URL");
                        GameLocalPath = string.IsNullOrWhiteSpace(urlcontent) ? openfile.FileName : urlcontent;
                    }
                    else
                    {
                        GameLocalPath = openfile.FileName;
                    }
                    
                }
            }
            catch (Exception eX)
            {
                // Any failure is logged under "setgamepath" and GameLocalPath keeps its previous
                // value.
                ErrorHelper.ErrorPutting(eX, "setgamepath");
            }
        }

        /// <summary>
        /// 保存路径
        /// </summary>
        private void Submit()
        {
            // The path goes on the LocalGames entry with the same ID and Area, which is added when
            // there is none yet (the save fills in the rest from the game list). When gameinfo is
            // null, nothing is saved and the window still closes.
            if (gameinfo != null)
            {
                var localgame = ViewModelLocator.UserGamesInfo.LocalGames.FirstOrDefault(x => x.ID ==gameinfo.ID &&x.Area == gameinfo.Area);
                if (localgame == null)
                    ViewModelLocator.UserGamesInfo.LocalGames.Add(localgame = new Config.LocalGames { ID = gameinfo.ID, Area = gameinfo.Area });
                localgame.LocalPath = GameLocalPath;

                ViewModelLocator.UserGamesInfo.SaveLocalGames();
            }

            Close();
        }


        /// <summary>
        /// 取消
        /// </summary>
        private void Cleanup()
        {
            Close();
        }


        /// <summary>
        /// 当前游戏信息
        /// </summary>
        GameInfo gameinfo { get; set; }

        /// <summary>
        /// A null DataContext returns early and leaves gameinfo as it was.
        /// </summary>
        private void GamePathSetWin_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null)
                return;

            gameinfo = DataContext as GameInfo;

            var mygame =
                ViewModelLocator.UserGamesInfo.LocalGames.FirstOrDefault(
                    x => x.ID ==gameinfo.ID && x.Area == gameinfo.Area);


            // A null Detail passes null to GetShortPath.
            var shortpath = Snippets.GetShortPath(ViewModelLocator.LocalNode.Detail?.Shortcut_Name);

            // A non-empty shortcut path is preferred; otherwise the default comes from
            // Snippets.GetGamePath for this game.
            var defaultPath = string.IsNullOrEmpty(shortpath) ? Snippets.GetGamePath(gameinfo) : shortpath;

            // The saved LocalPath is shown only when Snippets.IsValidURL accepts it; otherwise
            // defaultPath is shown.
            GameLocalPath = Snippets.IsValidURL(mygame?.LocalPath) ? (mygame?.LocalPath ?? "") : defaultPath;
        }
    }
}
