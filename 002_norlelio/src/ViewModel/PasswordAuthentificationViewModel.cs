/*
 * Backs the password prompt dialog. The verify command compares the typed VerifyStr with
 * PasswordStr, which the caller sets beforehand. On an exact, case-sensitive match it records OK
 * in the inherited Result and closes the window passed as the command parameter; otherwise it sets
 * ToolTips so the view can show a hint. The cancel command records Cancel and closes the window.
 */
using GalaSoft.MvvmLight.Command;
using norlelio.Windows;

namespace norlelio.ViewModel
{
    public class PasswordAuthentificationViewModel : MessageWinViewModel
    {
        public string _VerifyStr;
        public bool _ToolTips;
        public string VerifyStr
        {
            get { return this._VerifyStr; }
            set { Set(() => VerifyStr, ref _VerifyStr, value); }
        }
        public bool ToolTips
        {
            get { return this._ToolTips; }
            set { Set(() => ToolTips, ref _ToolTips, value); }
        }
        public string PasswordStr { get; set; }
        public RelayCommand<object> VerifyCommand { get; set; }
        public RelayCommand<object> CancelButtonCommand { get; set; }
        public PasswordAuthentificationViewModel()
        {
            VerifyCommand = new RelayCommand<object>(Verify);
            CancelButtonCommand = new RelayCommand<object>(CancelButton);
        }
        void Verify(object win)
        {
            // A null VerifyStr never matches, even when PasswordStr is also null.
            if (this.VerifyStr != null && this.VerifyStr.Equals(this.PasswordStr))
            {
                Result = MessageBoxResult.OK;
                (win as PasswordAuthentification).Close();
            }
            else
            {
                // ToolTips is not cleared here, so it stays true until something else resets it.
                ToolTips = true;
            }
        }
        void CancelButton(object win)
        {
            this.Result = MessageBoxResult.Cancel;
            (win as PasswordAuthentification).Close();
        }
    }
}
