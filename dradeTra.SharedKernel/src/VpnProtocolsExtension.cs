/*
 * Maps text to VpnProtocols and protocols to OpenVPN transport names, and exposes a fixed list of
 * protocol names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace dradeTra.SharedKernel
{
    public static class VpnProtocolsExtension
    {
        /// <summary>
        /// Holds enum names rather than display text, so each entry parses back through FromString;
        /// UDP and SOCKS5 are absent.
        /// </summary>
        public static readonly IReadOnlyCollection<string> _list = new Collection<string>{
            VpnProtocols.OpenVPN_TCP.ToString(),
            VpnProtocols.WireGuard.ToString()
        };
        public static IReadOnlyCollection<string> ActiveList() => _list;

        public static VpnProtocols FromString(string value)
        {
            // Null falls back to OpenVPN_TCP, but any unparseable text, including an empty string,
            // falls back to WireGuard. Matching ignores case, and a numeric string such as "2"
            // parses as OpenVPN_UDP.
            switch (value)
            {
                case null:
                    return VpnProtocols.OpenVPN_TCP;
                default:
                    if (!Enum.TryParse(value, true, out VpnProtocols result))
                    {
                        return VpnProtocols.WireGuard;
                    }
                    return result;
            }
        }

        public static string ToTransportName(this VpnProtocols protocol)
        {
            switch (protocol)
            {
                case VpnProtocols.OpenVPN_TCP:
                    return "tcp";
                case VpnProtocols.OpenVPN_UDP:
                    return "udp";
                default:
                    return null;
            }
        }
    }
}
