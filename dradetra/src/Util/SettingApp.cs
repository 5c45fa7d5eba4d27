using System;
using System.IO;

namespace dradetra.Util
{
    /// <summary>
    /// Paths of the OpenVPN programs shipped beside the app and of the .ovpn it writes.
    /// </summary>
    public static class SettingApp
    {
        private static readonly string OpenVpnDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpenVPN");

        public static string OpenVpn_Path => Path.Combine(OpenVpnDirectory, "openvpn.exe");

        public static string TapCtl_Path => Path.Combine(OpenVpnDirectory, "tapctl.exe");

        public static string Temp_ovpn() => Path.Combine(Path.GetTempPath(), "dradetra.ovpn");

        public static void Remove_Temp_ovpn()
        {
            try { File.Delete(Temp_ovpn()); } catch (Exception) { }
        }
    }
}
