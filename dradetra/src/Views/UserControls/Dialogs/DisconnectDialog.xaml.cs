using System.Windows.Controls;

namespace dradetra.Views.UserControls.Dialogs
{
    public partial class DisconnectDialog : UserControl
    {
        /// <summary>
        /// Set while the disconnect is awaited, so further clicks are ignored.
        /// </summary>
        public bool IsWaiting { get; set; }

        public DisconnectDialog()
        {
            InitializeComponent();
        }
    }
}
