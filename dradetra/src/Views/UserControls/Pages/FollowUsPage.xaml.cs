using System.Windows.Controls;

namespace dradetra.Views.UserControls.Pages
{
    public partial class FollowUsPage : UserControl
    {
        public FollowUsPage()
        {
            InitializeComponent();
        }
    }
}
