/*
 * Backs a custom message window whose two buttons pass the window itself as the command parameter.
 * Confirm runs SubAction, sets Result to OK and closes the window; cancel sets Cancel and closes
 * it. Result starts as Cancel, so a window closed any other way reports Cancel.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;

namespace norlelio.ViewModel
{
    /// <summary>
    /// 自定义弹窗
    /// </summary>
    public class MessageWinViewModel : ViewModelBase
    {
        private string _Message;
        private bool _IsCancel = false;

        public string Message
        {
            get => _Message;
            set => Set(() => Message, ref _Message, value);
        }
        public bool IsCancel
        {
            get => _IsCancel;
            set => Set(() => IsCancel, ref _IsCancel, value);
        }

        public Action SubAction { get; set; }

        public RelayCommand<object> ButtonCommand { get; set; }
        public RelayCommand<object> CancelButtonCommand { get; set; }

        public MessageBoxResult Result { get; set; } = MessageBoxResult.Cancel;

        public MessageWinViewModel()
        {
            ButtonCommand = new RelayCommand<object>(ButtonClick);
            CancelButtonCommand = new RelayCommand<object>(CancelButton);
        }

        private void ButtonClick(object win)
        {
            // SubAction runs before Result is set and the window closes, so if it throws the
            // window stays open and Result keeps its earlier value.
            SubAction?.Invoke();
            Result = MessageBoxResult.OK;
            (win as MessageWin).Close();
        }
        private void CancelButton(object win)
        {
            Result = MessageBoxResult.Cancel;
            (win as MessageWin).Close();
        }
    }
}
