/*
 * Defines the states the app shows for a connection and collapses the tunnel's VpnState into them.
 * Connecting and Reconnecting both show as Waiting, and every state without its own case shows as
 * Disconnected.
 */
using dradeTra.SharedKernel;

namespace dradetra.Core.OpenVPN.Enums
{
    public enum ConnectionStates
    {
        Disconnected,
        Waiting,
        Connected,
        Exiting,
        /// <summary>
        /// The tunnel faulted; the VPN button does nothing until the fault is cleared.
        /// </summary>
        Corrupted,
    }

    public static class ConnectionStatesExtension
    {
        /// <summary>
        /// States without a case, such as Idle and Configured, fall to Disconnected through the
        /// default branch.
        /// </summary>
        public static ConnectionStates ToConnectionState(this VpnState state)
        {
            switch (state)
            {
                case VpnState.Connecting:
                case VpnState.Reconnecting:
                    return ConnectionStates.Waiting;
                case VpnState.Connected:
                    return ConnectionStates.Connected;
                case VpnState.Disconnecting:
                    return ConnectionStates.Exiting;
                case VpnState.Faulted:
                    return ConnectionStates.Corrupted;
                default:
                    return ConnectionStates.Disconnected;
            }
        }
    }
}
