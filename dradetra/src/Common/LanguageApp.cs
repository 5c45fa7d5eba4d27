/*
 * Maps fixed message keys to display texts through one static dictionary that is only read after
 * it is built. Current returns the mapped text, or the key itself when there is no entry, so
 * callers may pass any plain text and get it back unchanged. Lookups are exact and case-sensitive.
 */
using System.Collections.Generic;

namespace dradetra.Common
{
    /// <summary>
    /// Display texts by key. Keys spell punctuation as words ("quationMark", "threeDots"); a key
    /// without an entry here is its own display text.
    /// </summary>
    public static class LanguageApp
    {
        /// <summary>
        /// Keys must match character for character, spelling included, or the key is shown as it
        /// is.
        /// </summary>
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            ["Are you sure you want to logout quationMark"] = "Are you sure you want to logout?",
            ["Are you sure you want to exit"] = "Are you sure you want to exit?",
            ["Are you sure you want to Delete Account"] = "Are you sure you want to delete your account?",
            ["account deleted threeDots logout"] = "Account deleted... logging out",
            ["Folllow Us"] = "Follow Us",
            ["Cannot access check your internet"] = "Cannot access the server, check your internet",
            ["Kill Switch is now active, if you to unlock your internet please click unlock"] = "Kill Switch is now active; to unlock your internet, please click Unlock",
            ["The server appears to be blocked in your region, switch to stored mode is unavailable"] = "The server appears to be blocked in your region; stored mode is unavailable",
            ["oops something went wrong with response please try again later"] = "Oops, something went wrong with the response, please try again later",
            ["oops something went wrong with server please try again later"] = "Oops, something went wrong with the server, please try again later",
            ["dradetra automatically disconnected"] = "dradetra disconnected automatically",
            ["unlock"] = "Unlock",
        };

        public static string Current(string key)
        {
            // Null gives null; "unlock" gives "Unlock", while "Connecting", having no entry, is
            // returned unchanged.
            return key != null && Texts.TryGetValue(key, out var text) ? text : key;
        }
    }
}
