using dradetra.ViewModels;
using System.Windows.Controls;

namespace dradetra.Views.UserControls.Dialogs
{
    public partial class DeleteDialog : UserControl
    {
        public DeleteDialog()
        {
            InitializeComponent();
            DataContext = new DeleteDialogViewModel();
        }
    }
}
