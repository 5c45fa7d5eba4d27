/*
 * End-to-end tests that talk to the running service over its pipe. They check its effects through
 * the programs in stubs/bin, the system's network interfaces and files in the temp folder. One
 * ServiceProcess is shared by all ServiceTests, while each test gets a fresh client, EventLog,
 * folder and .ovpn path, removed again in Dispose. The tests send settings, call connect,
 * disconnect and state methods, and wait for pushed events in arrival order. TunnelChildTests
 * starts a service of its own so it can kill it outright.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using dradeTra.Core.PipeService;
using dradeTra.SharedKernel;
using dradeTra.SharedKernel.Dto;
using Xunit;

namespace dradeTra.Tests
{
    /// <summary>
    /// IClassFixture makes one ServiceProcess for the whole class and passes it to each test's
    /// constructor, so whatever the service holds carries from one test to the next.
    /// </summary>
    [Collection("service")]
    public class ServiceTests : IClassFixture<ServiceProcess>, IDisposable
    {
        private readonly ServiceProcess _service;
        /// <summary>
        /// Connects to the fixed pipe the service listens on; the EventLog built on it sees only
        /// events pushed after the constructor subscribes.
        /// </summary>
        private readonly RpcClient _client = new RpcClient("dradeTraPipe");
        private readonly EventLog _events;
        // A folder of the caller's own; the service keeps to its own folders whatever folder a path names.
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dordaVel-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Lies in the temp folder itself, not under _dir, and Ovpn rewrites it on every call.
        /// </summary>
        private readonly string _ovpn = Path.Combine(Path.GetTempPath(), "dordaVel-" + Guid.NewGuid().ToString("N") + ".ovpn");

        public ServiceTests(ServiceProcess service)
        {
            _service = service;
            _events = new EventLog(_client);
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            _client.Dispose();
            Directory.Delete(_dir, true);
            File.Delete(_ovpn);
        }

        private string Ovpn(string body)
        {
            File.WriteAllText(_ovpn, body);
            return _ovpn;
        }

        /// <summary>
        /// MaxRetries defaults to 10, so only the retry test sets a low limit; the tests never
        /// create the openvpn.exe named under _dir.
        /// </summary>
        private Task Configure(string ovpn, string password, int maxRetries = 10) =>
            _client.CallAsync(PipeMethods.OpenVpnConfigure, new OpenVpnConfigurePayload
            {
                OpenVpnPath = Path.Combine(_dir, "openvpn.exe"),
                OvpnPath = ovpn,
                Username = "user@example.com",
                Password = password,
                MaxRetries = maxRetries
            });

        private async Task<VpnState> State(string method = PipeMethods.OpenVpnGetState) =>
            (await _client.CallAsync<StatePayload>(method)).State;

        [Fact]
        public async Task Ping_answers_true()
        {
            Assert.True((await _client.CallAsync<BoolPayload>(PipeMethods.Ping)).Value);
        }

        [Fact]
        public async Task Kill_switch_blocks_then_allows_through_netsh()
        {
            // Both run the netsh from stubs/bin with the service's NETSH_STATE, so they read back
            // what the service's own netsh calls recorded.
            string Profiles() => ServiceProcess.Run(Path.Combine(ServiceProcess.StubBin, "netsh"), "advfirewall show allprofiles", _service.NetshState);
            string Rules() => ServiceProcess.Run(Path.Combine(ServiceProcess.StubBin, "netsh"), "advfirewall firewall show rule name=all", _service.NetshState);

            await _client.CallAsync(PipeMethods.KillSwitchSet, new KillSwitchPayload { Enabled = true });
            // Enabling must leave exactly two profile lines with both block settings and add the
            // allow-app rule.
            Assert.Equal(2, Profiles().Split('\n').Count(l => l.Contains("blockinbound,blockoutbound")));
            Assert.Contains("name=i2VPNkillswitch_allow_app", Rules());

            await _client.CallAsync(PipeMethods.KillSwitchSet, new KillSwitchPayload { Enabled = false });
            // Disabling must leave no profile blocking outbound and no rule whose name contains
            // i2VPNkillswitch.
            Assert.Equal(0, Profiles().Split('\n').Count(l => l.Contains("blockoutbound")));
            Assert.DoesNotContain("i2VPNkillswitch", Rules());
        }

        [Fact]
        public async Task Tap_ensure_creates_the_adapter_with_tapctl()
        {
            // Removes any dradeTra interface left from before, so Exists can only come from this
            // call; Run ignores the exit code, so an absent link does no harm.
            ServiceProcess.Run("ip", "link del dradeTra");
            var result = await _client.CallAsync<TapEnsureResult>(PipeMethods.TapEnsure,
                new TapEnsurePayload { TapCtlPath = Path.Combine(_dir, "tapctl.exe") });
            Assert.True(result.Exists);
            // Checks the system's own interface list, not only the service's answer.
            Assert.Contains(NetworkInterface.GetAllNetworkInterfaces(), n => n.Name == "dradeTra");
        }

        [Fact]
        public async Task OpenVpn_connects_to_the_configured_server_and_disconnects()
        {
            await Configure(Ovpn("client\nproto udp\nremote 127.0.0.7 1194\nremote 127.0.0.8 1194\n"), "secret");
            Assert.Equal(VpnState.Configured, await State());

            await _client.CallAsync(PipeMethods.OpenVpnConnect);
            // Connecting is waited for first because EventLog consumes what it skips, so waiting
            // for Connected first would pass over it.
            _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Connecting);
            var connected = _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Connected);
            Assert.Equal("127.0.0.7", connected.PublicIp);
            Assert.Equal(VpnProtocols.OpenVPN_UDP.ToString(), connected.Protocol);
            Assert.Equal(VpnState.Connected, await State());

            // A second connect while Connected is refused, and the client raises that refusal as
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _client.CallAsync(PipeMethods.OpenVpnConnect));

            await _client.CallAsync(PipeMethods.OpenVpnDisconnect);
            // The state is read only after the Disconnected event, so the test does not catch it
            // midway.
            _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Disconnected);
            Assert.Equal(VpnState.Disconnected, await State());
        }

        [Fact]
        public async Task OpenVpn_that_keeps_failing_ends_with_end_of_retries()
        {
            // No remote line and maxRetries 2, so every attempt fails. Below, Reconnecting carries
            // attempts 1 and 2, and EndOfRetries carries 3, one past MaxRetries, before
            // Disconnected.
            await Configure(Ovpn("client\nproto tcp\n"), "secret", maxRetries: 2);
            await _client.CallAsync(PipeMethods.OpenVpnConnect);

            Assert.Equal(1, _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Reconnecting).RetryAttempt);
            Assert.Equal(2, _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Reconnecting).RetryAttempt);
            Assert.Equal(3, _events.WaitFor<VpnEventPayload>(PipeMethods.Events.EndOfRetries).RetryAttempt);
            _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Disconnected);
            Assert.Equal(VpnState.Disconnected, await State());
        }

        [Fact]
        public async Task OpenVpn_auth_failure_disconnects_and_faults_until_cleared_every_time()
        {
            var ovpn = Ovpn("client\nremote 127.0.0.7 1194\n");
            // Twenty rounds on the one service check that clearing a fault returns the service to
            // Idle each time and that repeated failures leave it answering.
            for (int round = 0; round < 20; round++)
            {
                // With an empty password the connect ends in AUTH_FAILED, unlike the "secret" used
                // by the connecting test.
                await Configure(ovpn, password: "");
                await _client.CallAsync(PipeMethods.OpenVpnConnect);

                _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Connecting);
                // Disconnected arrives before Faulted; waiting in the other order would skip it.
                _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Disconnected);
                Assert.Contains("AUTH_FAILED", _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Faulted).Note);
                Assert.Equal(VpnState.Faulted, await State());
                // While Faulted, connect is refused until OpenVpnClearFault moves the state to
                // Idle.
                await Assert.ThrowsAsync<InvalidOperationException>(() => _client.CallAsync(PipeMethods.OpenVpnConnect));

                await _client.CallAsync(PipeMethods.OpenVpnClearFault);
                Assert.Equal(VpnState.Idle, await State());
            }
            // Across all rounds no Reconnecting was pushed, so an auth failure is not retried.
            Assert.DoesNotContain(PipeMethods.Events.Reconnecting, _events.Methods);
            Assert.True((await _client.CallAsync<BoolPayload>(PipeMethods.Ping)).Value);
        }

        [Fact]
        public async Task Write_ovpn_writes_the_file_in_the_temp_folder()
        {
            // Asks for a file in _dir; the test expects the service to write it under the same
            // name in the temp folder, which is _ovpn, and to put nothing in _dir.
            var path = Path.Combine(_dir, Path.GetFileName(_ovpn));
            await _client.CallAsync(PipeMethods.OpenVpnWriteOvpn, new OpenVpnWriteOvpnPayload { Path = path, Contents = "remote 127.0.0.7 443\n" });
            Assert.Equal("remote 127.0.0.7 443\n", File.ReadAllText(_ovpn));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task WireGuard_connects_to_the_peer_endpoint_and_disconnects()
        {
            await _client.CallAsync(PipeMethods.WireGuardConfigure, new WireGuardConfigurePayload { Configuration = WireGuardConf });
            await _client.CallAsync(PipeMethods.WireGuardConnect);

            // The reported public IP is the host of the peer's Endpoint, 127.0.0.5.
            Assert.Equal("127.0.0.5", _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Connected).PublicIp);
            Assert.Equal(VpnState.Connected, await State(PipeMethods.WireGuardGetState));
            // dradeTra.conf.up in the temp folder holds the process id of the running tunnel
            // process, which must end after the disconnect.
            var child = System.Diagnostics.Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(Path.GetTempPath(), "dradeTra.conf.up"))));

            await _client.CallAsync(PipeMethods.WireGuardDisconnect);
            _events.WaitFor<VpnEventPayload>(PipeMethods.Events.Disconnected);
            // Ends polls, so this waits up to about ten seconds for that process to exit.
            Assert.True(ServiceProcess.Ends(child));
            Assert.Equal(VpnState.Disconnected, await State(PipeMethods.WireGuardGetState));
        }

        /// <summary>
        /// Shared with TunnelChildTests; only the host in Endpoint is checked.
        /// </summary>
        internal const string WireGuardConf = "[Interface]\nPrivateKey = aGVsbG8=\nAddress = 10.7.0.2/32\n\n[Peer]\nPublicKey = d29ybGQ=\nEndpoint = 127.0.0.5:51820\nAllowedIPs = 0.0.0.0/0\n";
    }

    /// <summary>
    /// This class uses no fixture: it starts and stops its own service, and the shared collection
    /// keeps that service from overlapping ServiceTests' service on the same pipe.
    /// </summary>
    [Collection("service")]
    public class TunnelChildTests
    {
        [Fact]
        public async Task Tunnel_child_ends_when_its_parent_ends()
        {
            using (var service = new ServiceProcess())
            using (var client = new RpcClient("dradeTraPipe"))
            {
                await client.CallAsync(PipeMethods.WireGuardConfigure, new WireGuardConfigurePayload { Configuration = ServiceTests.WireGuardConf });
                await client.CallAsync(PipeMethods.WireGuardConnect);
                var child = System.Diagnostics.Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(Path.GetTempPath(), "dradeTra.conf.up"))));

                // KILL gives the service no chance to shut down, so the child's exit cannot come
                // from the service's own shutdown.
                service.Signal("KILL");
                Assert.True(ServiceProcess.Ends(child));
            }
        }
    }
}
