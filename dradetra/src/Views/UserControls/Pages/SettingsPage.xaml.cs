using dradetra.ViewModels;
using System.Windows.Controls;

namespace dradetra.Views.UserControls.Pages
{
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            InitializeComponent();
            DataContext = new SettingsPageViewModel();
        }
    }
}
