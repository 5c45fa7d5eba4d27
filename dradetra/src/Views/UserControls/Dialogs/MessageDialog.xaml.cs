using dradetra.Common;
using System.Windows;
using System.Windows.Controls;

namespace dradetra.Views.UserControls.Dialogs
{
    public partial class MessageDialog : UserControl
    {
        /// <summary>
        /// A question has Yes and No; otherwise only an Ok that closes. Yes runs the handler, which
        /// decides what follows.
        /// </summary>
        public MessageDialog(string message, bool isQuestion, RoutedEventHandler yes = null)
        {
            InitializeComponent();
            Message.Text = message;
            if (yes != null)
                YesButton.Click += yes;
            if (!isQuestion)
            {
                YesButton.Visibility = Visibility.Collapsed;
                NoText.Text = LanguageApp.Current("Ok");
            }
        }
    }
}
