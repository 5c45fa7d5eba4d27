using dradetra.ViewModels;
using System.Windows.Controls;

namespace dradetra.Views.UserControls.Dialogs
{
    public partial class OutOfDateDialog : UserControl
    {
        public OutOfDateDialog()
        {
            InitializeComponent();
            DataContext = new OutOfDateDialogViewModel();
        }
    }
}
