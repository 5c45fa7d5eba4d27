using System.Windows.Controls;

namespace dradetra.Views.UserControls.shared
{
    public partial class TitleBar : UserControl
    {
        public TitleBar()
        {
            InitializeComponent();
        }
    }
}
