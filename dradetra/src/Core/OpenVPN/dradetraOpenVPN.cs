/*
 * Assembles OpenVPN client configuration text from the settings and a list of server addresses and
 * hands it to the pipe client for writing. The proto line it emits is the one the service later
 * reads to choose TCP or UDP.
 */
using dradetra.Services.DTOs.Shared;
using dradetra.Util;
using dradeTra.SharedKernel;
using System.Linq;
using System.Text;

namespace dradetra.Core.OpenVPN
{
    public static class dradetraOpenVPN
    {
        /// <summary>
        /// Builds the .ovpn for the given server IPs, one remote each, and has the service write
        /// it to SettingApp.Temp_ovpn().
        /// </summary>
        public static void Write_ovpn(SettingsDto settings, string[] ips)
        {
            // A protocol with no transport name falls back to TCP's, so the text always has a
            // proto line.
            var ovpn = new StringBuilder()
                .AppendLine("client")
                .AppendLine("dev tun")
                .AppendLine("proto " + (settings.Protocol.ToTransportName() ?? VpnProtocols.OpenVPN_TCP.ToTransportName()));
            foreach (var ip in ips ?? Enumerable.Empty<string>())
                ovpn.AppendLine($"remote {ip} {settings.openvpn_port}");
            ovpn.AppendLine("resolv-retry infinite")
                .AppendLine("nobind")
                .AppendLine("persist-key")
                .AppendLine("persist-tun")
                .AppendLine("auth-user-pass")
                .AppendLine("remote-cert-tls server")
                .AppendLine("verb 3");
            // The CA certificate is written inline between the tags; without one no ca block is
            // written.
            if (!string.IsNullOrEmpty(settings.openvpn_ca))
                ovpn.AppendLine("<ca>").AppendLine(settings.openvpn_ca.Trim()).AppendLine("</ca>");
            // The error flag is discarded, so a failed write is not reported to the caller.
            SingletonApp.dradetraPipe.OpenVpn_Write_ovpn(SettingApp.Temp_ovpn(), ovpn.ToString(), out _);
        }
    }
}
