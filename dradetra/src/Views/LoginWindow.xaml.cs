using dradetra.ViewModels;
using System.Windows;

namespace dradetra.Views
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            DataContext = new LoginWindowViewModel();
        }
    }
}
