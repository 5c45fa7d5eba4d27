/*
 * Backs the change-password page, with commands that take the page (or the main view model) as
 * their parameter and read the password boxes directly. OnPasswordChanged decides whether saving
 * is allowed and marks a confirmation that does not match. SaveCommand sends the three passwords
 * to the API. On success it stores the new password and navigates back; otherwise it reports
 * failure, and it first swaps to the login window when the result is unauthenticated. The Notify
 * and IsSaveEnable setters raise no change events, so the commands write the backing fields and
 * raise PropertyChanged themselves.
 */
using dradetra.Common;
using dradetra.Services;
using dradetra.ViewModels.Base;
using dradetra.Views;
using dradetra.Views.UserControls.shared;
using dradetra.Views.UserControls.Pages;
using dradetra.Services.DTOs.Authentication;
using dradetra.Util.ExtensionMethods;
using dradetra.Util.Security;
using System;
using System.Windows;
using System.Windows.Input;
using dradetra.Views.UserControls.Dialogs;
using dradetra.Services.helper;
using System.Windows.Media;
using System.Threading.Tasks;

namespace dradetra.ViewModels
{
    public class ChangePasswordPageViewModel : BaseViewModel
    {
        /// <summary>
        /// API client owned by this view model: created in the constructor and disposed only
        /// through Dispose(true).
        /// </summary>
        private readonly Ii2vpnAPI dradetraAPI;

        private ICommand _SaveCommand;
        private ICommand _DeleteCommand;

        private ICommand _OnPasswordChanged;

        public ICommand SaveCommand
        {
            get
            {
                if (_SaveCommand == null)
                {
                    // Created once on first read. The parameter is the page itself, so the
                    // passwords come straight from its password boxes.
                    _SaveCommand = new BindingCommand.Generic.Command<ChangePasswordPage>(async page =>
                    {
                        // Save stays disabled after any failure below, because nothing here
                        // re-enables it; it turns on again only when OnPasswordChanged
                        // re-evaluates the fields.
                        _IsSaveEnable = false;
                        OnPropertyChanged(nameof(IsSaveEnable));

                        // The previous message is cleared and the snackbar reopened in progress
                        // mode while the request is awaited.
                        _Notify.Clear();
                        _Notify.IsOpen = true;
                        _Notify.IsProgress = true;
                        OnPropertyChanged(nameof(Notify));

                        var changePasswordResult = await dradetraAPI.ChangePasswordAsync(page.OldPassword.Password, page.NewPassword.Password, page.ConfirmPassword.Password);

                        // Only both flags together count as success.
                        if (changePasswordResult.IsFine && changePasswordResult.IsAuth)
                        {
                            // The new password is persisted locally so the stored credentials
                            // match the server after the change.
                            SecureSettingApp.SavePassword(page.NewPassword.Password);

                            page.OldPassword.Clear();
                            page.NewPassword.Clear();
                            page.ConfirmPassword.Clear();

                            _Notify.Clear();
                            _Notify.IsOpen = true;
                            _Notify.Message = LanguageApp.Current("Password has been modified successfully");
                            OnPropertyChanged(nameof(Notify));

                            // The two-second pause keeps the success message visible before the
                            // back button's command leaves the page.
                            await Task.Delay(2000);

                            page.TitleBar.BackButton.Command.Execute(null);
                            return;
                        }

                        // When the session is not authenticated, a login window is opened at the
                        // main window's position. The old main window is then closed, and the
                        // login window becomes Application.Current.MainWindow.
                        if (!changePasswordResult.IsAuth)
                        {
                            Application.Current.Dispatcher.Invoke(() => {
                                var loginWindow = new LoginWindow();
                                loginWindow.Left = Application.Current.MainWindow.Left;
                                loginWindow.Top = Application.Current.MainWindow.Top;
                                loginWindow.Show();
                                loginWindow.Focus();
                                loginWindow.Activate();
                                Application.Current.MainWindow.Close();
                                Application.Current.MainWindow = loginWindow;
                            });
                        }

                        // Every failed result reaches this point, including the unauthenticated
                        // case above and IsAuth true with IsFine false, so all failures show the
                        // same message.
                        _Notify.Clear();
                        _Notify.IsOpen = true;
                        _Notify.Message = LanguageApp.Current("Password incorrect");
                        OnPropertyChanged(nameof(Notify));

                    });
                }

                return _SaveCommand;
            }
            set
            {
                _SaveCommand = value;
            }



        }

        public ICommand DeleteCommand
        {
            get
            {

                if (_DeleteCommand == null)
                {
                    // The parameter is the main app view model. Its ContentDialog first shows a
                    // confirmation message, and the callback replaces it with the DeleteDialog
                    // where the password is entered.
                    _DeleteCommand = new BindingCommand.Generic.Command<MainAppViewModel>(mainvm =>
                    {
                        mainvm.ContentDialog = new MessageDialog(LanguageApp.Current("Are you sure you want to Delete Account"),true, (o, s) => {
                            mainvm.ContentDialog = new DeleteDialog();
                        });
                    });
                }

                return _DeleteCommand;
            }
            set
            {
                _DeleteCommand = value;
            }

        }

        public ICommand OnPasswordChanged
        {
            get
            {
                if (_OnPasswordChanged == null)
                {
                    _OnPasswordChanged = new BindingCommand.Generic.Command<ChangePasswordPage>(page =>
                    {
                        // The flag is recomputed from scratch on each change. For example, old
                        // "a", new "xy", confirm "xz" leaves it false and paints the confirm
                        // border red; once confirm becomes "xy" it turns true and the border
                        // returns to GlassWhiteApp.
                        _IsSaveEnable = false;
                        if (page != null &&
                        !string.IsNullOrEmpty(page.OldPassword.Password) &&
                        !string.IsNullOrEmpty(page.NewPassword.Password) &&
                        !string.IsNullOrEmpty(page.ConfirmPassword.Password) &&
                        page.NewPassword.Password.Equals(page.ConfirmPassword.Password))
                        {
                            _IsSaveEnable = true;
                        }

                        if (!page.NewPassword.Password.Equals(page.ConfirmPassword.Password)) {
                            page.ConfirmPassword.BorderBrush = Brushes.Red;
                        }
                        else
                        {
                            page.ConfirmPassword.BorderBrush = ResourcesApp.GlassWhiteApp;
                        }

                        OnPropertyChanged(nameof(IsSaveEnable));

                        // Any edit to the fields clears a message left by an earlier save attempt.
                        _Notify.Clear();
                        OnPropertyChanged(nameof(Notify));
                    });
                }

                return _OnPasswordChanged;
            }
            set
            {
                _OnPasswordChanged = value;
            }
        }

        public string Email
        {
            // Read from secure settings on every get, not cached.
            get { return SecureSettingApp.GetEmail(); }
        }

        private bool _IsSaveEnable;

        /// <summary>
        /// The setter raises no PropertyChanged, so code that changes the value must raise it, as
        /// the commands do.
        /// </summary>
        public bool IsSaveEnable
        {
            get { return _IsSaveEnable; }
            set
            {
                _IsSaveEnable = value;
            }
        }

        private SnackNotify _Notify;

        public SnackNotify Notify
        {
            get { return _Notify; }
            set {
                _Notify
                    = value;
            }
        }

        public ChangePasswordPageViewModel()
        {
            dradetraAPI = new dradetraAPI();
            _Notify = new SnackNotify();
        }
        #region Dispose
        private bool disposed = false;

        ~ChangePasswordPageViewModel()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls no-ops. The API client is disposed only on an
        /// explicit Dispose, not from the finalizer.
        /// </summary>
        protected virtual void Dispose (bool disposing)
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

        #endregion
    }
}
