using BindingCommand;
using dradetra.Common;
using dradetra.Services;
using dradetra.Util.Security;
using dradetra.ViewModels.Base;
using System.Windows.Input;

namespace dradetra.ViewModels
{
    /// <summary>
    /// Sends the feedback form through FeedbackAsync.
    /// </summary>
    public class FeedbackDialogViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public string Email { get; set; } = SecureSettingApp.GetEmail();
        public string Content { get; set; }
        public SnackNotify Notify { get; } = new SnackNotify();

        public ICommand SendCommand => new Command(async () =>
        {
            using (Ii2vpnAPI api = new dradetraAPI())
            {
                var result = await api.FeedbackAsync(Name, Email, Content);
                Notify.Clear();
                Notify.IsOpen = true;
                Notify.Message = LanguageApp.Current(result.IsFine ? "Thank you for your feedback" : "Please try again later");
                OnPropertyChanged(nameof(Notify));
            }
        });
    }
}
