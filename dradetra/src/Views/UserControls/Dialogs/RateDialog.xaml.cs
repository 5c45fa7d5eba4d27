using System.Windows.Controls;

namespace dradetra.Views.UserControls.Dialogs
{
    public partial class RateDialog : UserControl
    {
        public RateDialog()
        {
            InitializeComponent();
        }
    }
}
