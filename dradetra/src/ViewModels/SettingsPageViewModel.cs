using dradetra.Properties;
using dradetra.ViewModels.Base;
using System;

namespace dradetra.ViewModels
{
    /// <summary>
    /// The user's options; each change is saved, then OnGlobalAction tells the app.
    /// </summary>
    public class SettingsPageViewModel : BaseViewModel
    {
        public static event Action OnGlobalAction;

        public bool EnableKillSwitch { get => Settings.Default.enable_killswitch; set => Change(() => Settings.Default.enable_killswitch = value); }
        public bool EnableMinimized { get => Settings.Default.enable_minimized; set => Change(() => Settings.Default.enable_minimized = value); }
        public bool EnableSmartCard { get => Settings.Default.enable_smartcard; set => Change(() => Settings.Default.enable_smartcard = value); }
        public int NumCycleOfReconnecting { get => Settings.Default.numCycleOfReconnecting; set => Change(() => Settings.Default.numCycleOfReconnecting = value); }

        private void Change(Action set)
        {
            set();
            Settings.Default.Save();
            OnGlobalAction?.Invoke();
        }
    }
}
