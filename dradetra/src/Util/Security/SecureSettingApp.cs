/*
 * Stores account values in the application settings after encrypting them with Windows DPAPI for
 * the current user and turning the bytes into Base64 text. Each Save sets one setting and then
 * saves the settings, and each Get reverses the steps. Empty, missing or unreadable stored values
 * all read back as an empty string, so callers cannot tell a blank value from a failure.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using dradetra.Properties;

namespace dradetra.Util.Security
{
    /// <summary>
    /// Account values kept in the user settings, encrypted for the current Windows user.
    /// </summary>
    public static class SecureSettingApp
    {
        public static string GetEmail() => Unprotect(Settings.Default.email);
        public static void SaveEmail(string email) => Save(() => Settings.Default.email = Protect(email));

        public static string GetPassword() => Unprotect(Settings.Default.password);
        public static void SavePassword(string password) => Save(() => Settings.Default.password = Protect(password));

        public static string GetIsPremium() => Unprotect(Settings.Default.is_premium);
        /// <summary>
        /// Stored as the text "True" or "False"; GetIsPremium returns that text, or an empty string
        /// when unset.
        /// </summary>
        public static void SaveIsPremium(bool isPremium) => Save(() => Settings.Default.is_premium = Protect(isPremium.ToString()));

        /// <summary>
        /// The stored copy of the backend's application data, read back in stored mode.
        /// </summary>
        public static string GetApplicationData() => Unprotect(Settings.Default.application_data);
        public static void SaveApplicationData(string json) => Save(() => Settings.Default.application_data = Protect(json));

        public static string GetToken() => Unprotect(Settings.Default.token);
        public static void SaveToken(string token) => Save(() => Settings.Default.token = Protect(token));

        private static void Save(Action set)
        {
            set();
            // Persists at once, so every single Save call writes the settings out.
            Settings.Default.Save();
        }

        private static string Protect(string value)
        {
            // Null and empty both store as an empty string, which is how SaveToken(null) clears
            // the token.
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            // No extra entropy is used; the scope ties the bytes to the current Windows user, so
            // another user's stored values read back empty.
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        private static string Unprotect(string stored)
        {
            if (string.IsNullOrEmpty(stored))
                return string.Empty;
            try
            {
                var data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                // Text that is not Base64, or that DPAPI cannot decrypt for this user, reads as
                // empty instead of throwing.
                return string.Empty;
            }
        }
    }
}
