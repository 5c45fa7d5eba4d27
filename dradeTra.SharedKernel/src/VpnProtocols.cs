/*
 * Declares the tunnel protocols and tunnel lifecycle states shared by both sides of the pipe.
 */
namespace dradeTra.SharedKernel
{
    public enum VpnProtocols
    {
        WireGuard,
        OpenVPN_TCP,
        OpenVPN_UDP,
        SOCKS5,
    }

    public enum VpnState
    {
        Idle,
        Configured,
        Connecting,
        Connected,
        Reconnecting,
        Disconnecting,
        Disconnected,
        Faulted,
    }
}
