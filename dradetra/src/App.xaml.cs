using dradetra.Util.Security;
using dradetra.Views;
using System.Windows;

namespace dradetra
{
    /// <summary>
    /// Opens the main window when credentials are saved, else the login window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Window window;
            if (!string.IsNullOrEmpty(SecureSettingApp.GetEmail()) && !string.IsNullOrEmpty(SecureSettingApp.GetPassword()))
                window = new MainWindow();
            else
                window = new LoginWindow();
            MainWindow = window;
            window.Show();
        }
    }
}
