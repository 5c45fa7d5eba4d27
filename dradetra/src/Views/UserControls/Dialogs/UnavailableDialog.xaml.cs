using dradetra.Common;
using System.Windows.Controls;

namespace dradetra.Views.UserControls.Dialogs
{
    public partial class UnavailableDialog : UserControl
    {
        public UnavailableDialog() : this(LanguageApp.Current("This server is unavailable"))
        {
        }

        public UnavailableDialog(string message)
        {
            InitializeComponent();
            Message.Text = message;
        }
    }
}
