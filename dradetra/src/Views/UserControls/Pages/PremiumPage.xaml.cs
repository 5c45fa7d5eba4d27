using System.Windows.Controls;

namespace dradetra.Views.UserControls.Pages
{
    public partial class PremiumPage : UserControl
    {
        public PremiumPage()
        {
            InitializeComponent();
            ExpiresDate.Text = Properties.Settings.Default.expires_date_permium;
        }
    }
}
