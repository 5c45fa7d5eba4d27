/*
 * Adds state predicates for the tunnel lifecycle and defines in-process event arguments that
 * mirror VpnEventPayload.
 */
namespace dradeTra.SharedKernel
{
    public static class VpnStateExtensions
    {
        public static bool CanConnect(this VpnState s)
        {
            // Idle and Faulted are excluded, so a tunnel that has never been configured, or has
            // faulted, cannot connect.
            return s == VpnState.Configured || s == VpnState.Disconnected;
        }

        public static bool IsRunning(this VpnState s)
        {
            // Disconnecting counts as neither running nor connectable.
            return s == VpnState.Connecting || s == VpnState.Connected || s == VpnState.Reconnecting;
        }
    }

    /// <summary>
    /// Payload of vpn.* events. Service -> UI.
    /// </summary>
    public sealed class VpnTunnelEventArgs : System.EventArgs
    {
        public VpnState State { get; set; }
        public string PublicIp { get; set; }
        public VpnProtocols Protocol { get; set; }
        public int RetryAttempt { get; set; }
        public int MaxRetries { get; set; }
        public string Note { get; set; }
    }
}
