/*
 * Backs the account-deletion dialog. DeleteCommand sends the password typed in the dialog to the
 * API's delete call and shows the outcome in Notify. On success it replaces the main window with a
 * login window and disposes this view model. IsWaiting drives the UI and, through the command's
 * can-execute predicate, blocks a second request while one is pending.
 */
using dradetra.Services;
using dradetra.Services.helper;
using dradetra.Util.ExtensionMethods;
using dradetra.ViewModels.Base;
using dradetra.Views;
using dradetra.Views.UserControls.Dialogs;
using dradetra.Views.UserControls.Pages;
using System;
using System.Windows;
using System.Windows.Input;
using dradetra.Common;
using dradetra.Services.DTOs.Authentication;
using System.Threading.Tasks;

namespace dradetra.ViewModels
{
    class DeleteDialogViewModel : BaseViewModel
    {
        private readonly Ii2vpnAPI dradetraAPI;

        private ICommand _DeleteCommand;

        public ICommand DeleteCommand
        {
            get
            {
                // Every read of this getter builds and stores a new command. The !IsWaiting
                // predicate disables it while a request is in flight.
                return _DeleteCommand = new BindingCommand.Generic.Command<DeleteDialog>(async dialog =>
            {
                _Notify.Clear();
                IsWaiting = true;
                var result = await dradetraAPI.DeleteAsync(dialog.Password.Password);
                // Any other result, including an unauthenticated one, falls through to the
                // incorrect-password message.
                if(result.IsFine && result.IsAuth)
                {
                    IsWaiting = false;
                    _Notify.IsOpen = true;
                    _Notify.Message = LanguageApp.Current("account deleted threeDots logout");
                    OnPropertyChanged(nameof(Notify));
                    // Invoke with an async lambda returns that lambda's Task, so awaiting it waits
                    // until the login window has replaced the main window and Dispose has run. The
                    // lambda waits 40 ms before building the window.
                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        await Task.Delay(40);
                        var loginWindow = new LoginWindow();
                        loginWindow.Left = Application.Current.MainWindow.Left;
                        loginWindow.Top = Application.Current.MainWindow.Top;
                        loginWindow.Show();
                        loginWindow.Focus();
                        loginWindow.Activate();
                        Application.Current.MainWindow.Close();
                        Application.Current.MainWindow = loginWindow;
                        // Releases the API client once the account is gone and the user is back at
                        // login.
                        Dispose();
                    });
                }
                else
                {
                    IsWaiting = false;
                    _Notify.IsOpen = true;
                    _Notify.Message = LanguageApp.Current("The password isn't correct");
                    OnPropertyChanged(nameof(Notify));
                }

            }, x => !IsWaiting);
            }
            set
            {
                _DeleteCommand = value;
            }
        }

        private bool _IsWaiting;

        public bool IsWaiting
        {
            get { return _IsWaiting; }
            // Unlike Notify, this setter raises PropertyChanged itself. The value also gates
            // DeleteCommand through its can-execute predicate.
            set
            {
                _IsWaiting = value;
                OnPropertyChanged(nameof(IsWaiting));
            }
        }

        private SnackNotify _Notify;

        public SnackNotify Notify
        {
            get { return _Notify; }
            set
            {
                _Notify
                     = value;
            }
        }

        public DeleteDialogViewModel()
        {
            dradetraAPI = new dradetraAPI();
            _Notify = new SnackNotify();
        }

        private bool disposed = false;

        ~DeleteDialogViewModel()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Same pattern as the page view model: a guard flag for repeat calls, and the API client
        /// is released only when called from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {

                if (disposing)
                {
                    dradetraAPI.Dispose();
                }

                disposed = true;
            }
        }
    }
}
