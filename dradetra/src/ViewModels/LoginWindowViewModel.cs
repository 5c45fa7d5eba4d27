using BindingCommand.Generic;
using dradetra.Common;
using dradetra.Services;
using dradetra.Util.Security;
using dradetra.ViewModels.Base;
using dradetra.Views;
using System.Windows;
using System.Windows.Input;

namespace dradetra.ViewModels
{
    /// <summary>
    /// Signs in with email and password; on success keeps the account and swaps to the main window.
    /// </summary>
    public class LoginWindowViewModel : BaseViewModel
    {
        private string _Message;

        public string Email { get; set; } = SecureSettingApp.GetEmail();
        public string Message { get => _Message; set { _Message = value; OnPropertyChanged(nameof(Message)); } }

        /// <summary>
        /// Every way back to this window (logout, delete account, a refused account) ends the saved
        /// account, so the next start opens this window, and ends its backend token.
        /// </summary>
        public LoginWindowViewModel() => Logout();

        private static async void Logout()
        {
            SecureSettingApp.SavePassword(null);
            if (string.IsNullOrEmpty(SecureSettingApp.GetToken()))
                return;
            using (Ii2vpnAPI api = new dradetraAPI())
                await api.LogoutAsync();
        }

        public ICommand LoginCommand => new Command<LoginWindow>(async window =>
        {
            var password = window.Password.Password;
            using (Ii2vpnAPI api = new dradetraAPI())
            {
                var result = await api.LoginAsync(Email, password);
                if (!result.IsFine)
                {
                    Message = result.ErrorMessage ?? LanguageApp.Current("Cannot access check your internet");
                    return;
                }
                SecureSettingApp.SaveEmail(Email);
                SecureSettingApp.SavePassword(password);
                Properties.Settings.Default.user_id = result.Content.user_id;
                Properties.Settings.Default.Save();
            }

            var main = new MainWindow { Left = window.Left, Top = window.Top };
            main.Show(); main.Focus(); main.Activate();
            window.Close();
            Application.Current.MainWindow = main;
        });
    }
}
