/*
 * Keeps the user area's pages in a dictionary keyed by name and switches UserCurrentPage between
 * them; GoPageCommand, Cancel and FeedBackShow all go through GoPage. Init must run before any
 * switch, because it creates the pages and shows "UserInfo".
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using norlelio.WinPage;
using System.Collections.Generic;
using System.Windows.Controls;

namespace norlelio.ViewModel
{
    public class UserContentViewModel : ViewModelBase
    {
        private Page _UserCurrentPage;

        public Page UserCurrentPage
        {
            get { return _UserCurrentPage; }
            set { Set(() => UserCurrentPage, ref _UserCurrentPage, value); }
        }

        public RelayCommand<object> GoPageCommand
        {
            get;
            set;
        }

        private string _FeedBackString;

        public string FeedBackString
        {
            get { return _FeedBackString; }
            set { Set(() => FeedBackString, ref _FeedBackString, value); }
        }

        private bool _FeedBackStatus;

        public bool FeedBackStatus
        {
            get { return _FeedBackStatus; }
            set { Set(() => FeedBackStatus, ref _FeedBackStatus, value); }
        }

        public RelayCommand CancelCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by Init, with the keys "UserInfo", "AddUserInfo" and "FeedBack".
        /// </summary>
        public readonly Dictionary<string, Page> UserContentPages = new Dictionary<string, Page>();

        public UserContentViewModel()
        {
            GoPageCommand = new RelayCommand<object>(GoPage);
            CancelCommand = new RelayCommand(Cancel);
        }

        /// <summary>
        /// Adds each page only if it is missing, so a repeated call keeps the same instances. It
        /// then resets the feedback state, returns to UserInfo, and returns this for chaining.
        /// </summary>
        public UserContentViewModel Init()
        {
            if (!UserContentPages.ContainsKey("UserInfo"))
            {
                UserContentPages.Add("UserInfo", new New_UserInfoPage());
            }
            if (!UserContentPages.ContainsKey("AddUserInfo"))
            {
                UserContentPages.Add("AddUserInfo", new AddUserInfoPage());
            }
            if (!UserContentPages.ContainsKey("FeedBack"))
            {
                UserContentPages.Add("FeedBack", new FeedBackPersonalInfoPage());
            }
            UserCurrentPage = UserContentPages["UserInfo"];
            FeedBackStatus = false;
            FeedBackString = "";
            return this;
        }

        public void Cancel()
        {
            GoPage("UserInfo");
        }

        /// <summary>
        /// Sets the status and text before switching, so the feedback page shows them when it
        /// appears.
        /// </summary>
        public void FeedBackShow(bool status, string feedback)
        {
            FeedBackStatus = status;
            FeedBackString = feedback;
            GoPage("FeedBack");
        }

        /// <summary>
        /// The key's ToString text selects the page. A key not in UserContentPages throws
        /// KeyNotFoundException, and a null key throws as well.
        /// </summary>
        public void GoPage(object key)
        {
            UserCurrentPage = UserContentPages[key.ToString()];
        }
    }
}
