using dradetra.ViewModels;
using System.Windows;

namespace dradetra.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var viewModel = new MainAppViewModel();
            DataContext = viewModel;
            // However the window closes (logout, quit, its own close, a 401, delete account), its view model goes with it.
            Closed += (s, e) => viewModel.Dispose();
        }
    }
}
