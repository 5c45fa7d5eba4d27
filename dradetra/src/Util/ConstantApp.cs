/*
 * Builds the status line values shown for each connection state: a looked-up text with its brush,
 * plus an optional IP. Each getter makes a new StatusText and _IP returns a copy with the address
 * set, so no shared instance is ever changed.
 */
using dradetra.Common;
using dradetra.Util.ExtensionMethods;
using System.Windows.Media;

namespace dradetra.Util
{
    /// <summary>
    /// The three connection status texts; their colours tell them apart.
    /// </summary>
    public static class ConstantApp
    {
        public static StatusText UnconnectField_StatusText => new StatusText(LanguageApp.Current("Not Connected"), ResourcesApp.RedSignal);
        public static StatusText ConnectingField_StatusText => new StatusText(LanguageApp.Current("Connecting"), Brushes.White);
        public static StatusText ConnectionField_StatusText => new StatusText(LanguageApp.Current("Connected"), ResourcesApp.NewGreen);
    }

    public class StatusText
    {
        public StatusText(string text, Brush color)
        {
            Text = text;
            Color = color;
        }

        public string Text { get; }
        public Brush Color { get; }
        public string IP { get; private set; }

        /// <summary>
        /// The original keeps its IP unset; only the copy carries the address.
        /// </summary>
        public StatusText _IP(string ip) => new StatusText(Text, Color) { IP = ip };
    }
}
