using dradetra.ViewModels;
using System.Windows;

namespace dradetra.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainAppViewModel();
        }
    }
}
