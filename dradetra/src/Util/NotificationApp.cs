/*
 * Owns the system tray icon, its one-item context menu and its balloon tips. Callers attach their
 * handlers after construction through the AddEventTo methods, and Dispose hides the icon before
 * releasing it and the menu item.
 */
using dradetra.Common;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dradetra.Util
{
    /// <summary>
    /// The tray icon with its Quit menu and balloons. The icon is a blank placeholder.
    /// </summary>
    public class NotificationApp : IDisposable
    {
        private readonly NotifyIcon _notifyIcon;
        private readonly ToolStripMenuItem _quit;

        public NotificationApp(bool isDarkTheme)
        {
            _quit = new ToolStripMenuItem(LanguageApp.Current("Quit"));
            var menu = new ContextMenuStrip();
            menu.Items.Add(_quit);
            // Visible is set here, so the icon appears in the tray as soon as the object is built.
            _notifyIcon = new NotifyIcon
            {
                Icon = Icon.FromHandle(new Bitmap(16, 16).GetHicon()),
                Text = "dradetra",
                ContextMenuStrip = menu,
                Visible = true
            };
        }

        /// <summary>
        /// The handler gets the click's MouseEventArgs.
        /// </summary>
        public void AddEventToTray(EventHandler handler) => _notifyIcon.MouseClick += (s, e) => handler(s, e);
        public void AddEventToQuit(EventHandler handler) => _quit.Click += handler;
        public void AddEventToBalloon(EventHandler handler) => _notifyIcon.BalloonTipClicked += handler;

        public void ConnectedBalloon(string text) => Balloon(LanguageApp.Current("Connected"), text);
        public void DisconnectedBalloon(string text) => Balloon(LanguageApp.Current("Disconnected"), text);
        public void WhenCloseAppBalloon() => Balloon("dradetra", LanguageApp.Current("dradetra is still running in the tray"));

        /// <summary>
        /// Asks for a 3000 ms balloon; blank text repeats the title, e.g. DisconnectedBalloon("")
        /// shows "Disconnected" as both title and text.
        /// </summary>
        private void Balloon(string title, string text) => _notifyIcon.ShowBalloonTip(3000, title, string.IsNullOrWhiteSpace(text) ? title : text, ToolTipIcon.Info);

        public void Dispose()
        {
            // Hiding first takes the icon out of the tray at once.
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            _quit.Dispose();
        }
    }
}
