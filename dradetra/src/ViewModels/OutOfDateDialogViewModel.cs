using BindingCommand;
using dradetra.ViewModels.Base;
using System.Diagnostics;
using System.Windows.Input;

namespace dradetra.ViewModels
{
    public class OutOfDateDialogViewModel : BaseViewModel
    {
        private string _DownloadPath;

        public string DownloadPath { get => _DownloadPath; set { _DownloadPath = value; OnPropertyChanged(nameof(DownloadPath)); } }

        public ICommand DownloadCommand => new Command(() =>
        {
            if (!string.IsNullOrEmpty(DownloadPath))
                Process.Start(new ProcessStartInfo { FileName = DownloadPath, UseShellExecute = true });
        });
    }
}
