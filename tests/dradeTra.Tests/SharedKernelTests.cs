/*
 * Unit tests of the VpnProtocols and VpnState helpers, run without the service.
 */
using dradeTra.SharedKernel;
using Xunit;

namespace dradeTra.Tests
{
    public class SharedKernelTests
    {
        /// <summary>
        /// Null and empty differ: null gives OpenVPN_TCP, while empty and unknown text give
        /// WireGuard. The lower-case name matches OpenVPN_UDP, and the digit string 2 is accepted
        /// as OpenVPN_UDP too.
        /// </summary>
        [Theory]
        [InlineData(null, VpnProtocols.OpenVPN_TCP)]
        [InlineData("openvpn_udp", VpnProtocols.OpenVPN_UDP)]
        [InlineData("2", VpnProtocols.OpenVPN_UDP)]
        [InlineData("", VpnProtocols.WireGuard)]
        [InlineData("nonsense", VpnProtocols.WireGuard)]
        public void FromString_parses_by_name_or_falls_back(string value, VpnProtocols expected)
        {
            Assert.Equal(expected, VpnProtocolsExtension.FromString(value));
        }

        [Fact]
        public void Only_OpenVPN_members_have_a_transport_name()
        {
            Assert.Equal("tcp", VpnProtocols.OpenVPN_TCP.ToTransportName());
            Assert.Equal("udp", VpnProtocols.OpenVPN_UDP.ToTransportName());
            Assert.Null(VpnProtocols.WireGuard.ToTransportName());
            Assert.Null(VpnProtocols.SOCKS5.ToTransportName());
        }

        [Fact]
        public void Connect_and_running_checks_group_the_states()
        {
            // Loops over every VpnState, so a new member is checked against both groups without
            // changing the test.
            foreach (VpnState s in System.Enum.GetValues(typeof(VpnState)))
            {
                Assert.Equal(s == VpnState.Configured || s == VpnState.Disconnected, s.CanConnect());
                Assert.Equal(s == VpnState.Connecting || s == VpnState.Connected || s == VpnState.Reconnecting, s.IsRunning());
            }
        }
    }
}
