using System.ComponentModel;

namespace dradetra.ViewModels.ControlModels
{
    /// <summary>
    /// A country, or a group of servers, in the server list.
    /// </summary>
    public class CountryServerItem : INotifyPropertyChanged
    {
        private bool _IsSelected;
        private bool _Show = true;

        public string Name { get; set; }
        public string[] IPs { get; set; }
        /// <summary>
        /// -1: premium, soon; -10: unavailable; otherwise higher is better.
        /// </summary>
        public int ConnectionLevel { get; set; }
        public bool IsSelected { get => _IsSelected; set { _IsSelected = value; OnPropertyChanged(nameof(IsSelected)); } }
        public bool Show { get => _Show; set { _Show = value; OnPropertyChanged(nameof(Show)); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
