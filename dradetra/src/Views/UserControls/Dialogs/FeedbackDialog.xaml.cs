using dradetra.ViewModels;
using System.Windows.Controls;

namespace dradetra.Views.UserControls.Dialogs
{
    public partial class FeedbackDialog : UserControl
    {
        public FeedbackDialog()
        {
            InitializeComponent();
            DataContext = new FeedbackDialogViewModel();
        }
    }
}
