using dradetra.ViewModels;
using System.Windows.Controls;

namespace dradetra.Views.UserControls.Pages
{
    public partial class ChangePasswordPage : UserControl
    {
        public ChangePasswordPage()
        {
            InitializeComponent();
            var viewModel = new ChangePasswordPageViewModel();
            DataContext = viewModel;
            OldPassword.PasswordChanged += (s, e) => viewModel.OnPasswordChanged.Execute(this);
            NewPassword.PasswordChanged += (s, e) => viewModel.OnPasswordChanged.Execute(this);
            ConfirmPassword.PasswordChanged += (s, e) => viewModel.OnPasswordChanged.Execute(this);
            Unloaded += (s, e) => viewModel.Dispose();
        }
    }
}
