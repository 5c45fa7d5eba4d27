/*
 * String method names that go in PipeMessage.Method. The request names the UI sends are grouped
 * under app, openvpn and wireguard prefixes, and the event names are the ones the service pushes.
 * These strings form the wire contract, so both processes must agree on each value.
 */
namespace dradeTra.SharedKernel
{
    /// <summary>
    /// Method names exchanged over the pipe between the UI app
    /// and the local service.
    /// </summary>
    public static class PipeMethods
    {
        public const string Ping = "app.ping";

        public const string StartupIsRegistered = "app.startup.is_registered";
        public const string StartupAdd = "app.startup.add";
        public const string StartupRemove = "app.startup.remove";

        public const string KillSwitchSet = "app.killswitch.set";

        public const string TapEnsure = "app.tap.ensure";

        /// <summary>
        /// OpenVPN and WireGuard each expose the same verbs under their own prefix: configure,
        /// connect, disconnect, reconnect, state and clear_fault. Only OpenVPN adds write_ovpn.
        /// </summary>
        public const string OpenVpnConfigure = "openvpn.configure";
        public const string OpenVpnConnect = "openvpn.connect";
        public const string OpenVpnDisconnect = "openvpn.disconnect";
        public const string OpenVpnReconnect = "openvpn.reconnect";
        public const string OpenVpnGetState = "openvpn.state";
        public const string OpenVpnClearFault = "openvpn.clear_fault";
        public const string OpenVpnWriteOvpn = "openvpn.write_ovpn";

        public const string WireGuardConfigure = "wireguard.configure";
        public const string WireGuardConnect = "wireguard.connect";
        public const string WireGuardDisconnect = "wireguard.disconnect";
        public const string WireGuardReconnect = "wireguard.reconnect";
        public const string WireGuardGetState = "wireguard.state";
        public const string WireGuardClearFault = "wireguard.clear_fault";

        public static class Events
        {
            /// <summary>
            /// Event names share one vpn prefix rather than a per-protocol prefix, so a listener
            /// can tell tunnels apart only through the payload.
            /// </summary>
            public const string Connecting = "vpn.connecting";
            public const string Connected = "vpn.connected";
            public const string Reconnecting = "vpn.reconnecting";
            public const string Disconnected = "vpn.disconnected";
            public const string EndOfRetries = "vpn.end_of_retries";
            public const string Faulted = "vpn.faulted";
            public const string Notice = "vpn.notice";
        }
    }
}
