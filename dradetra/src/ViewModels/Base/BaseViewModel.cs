using System.ComponentModel;
using System.Windows;

namespace dradetra.ViewModels.Base
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Kept in the settings.
        /// </summary>
        public bool IsDarkTheme
        {
            get => Properties.Settings.Default.is_dark_theme;
            set
            {
                Properties.Settings.Default.is_dark_theme = value;
                Properties.Settings.Default.Save();
                OnPropertyChanged(nameof(IsDarkTheme));
            }
        }

        /// <summary>
        /// The text direction of the app's one language.
        /// </summary>
        public FlowDirection Direction => FlowDirection.LeftToRight;
    }
}
