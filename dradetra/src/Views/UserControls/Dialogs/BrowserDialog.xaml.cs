using System;
using System.Windows.Controls;

namespace dradetra.Views.UserControls.Dialogs
{
    public partial class BrowserDialog : UserControl
    {
        public BrowserDialog(string title, string url)
        {
            InitializeComponent();
            Title.Text = title;
            if (!string.IsNullOrEmpty(url))
                Browser.Navigate(new Uri(url));
        }
    }
}
