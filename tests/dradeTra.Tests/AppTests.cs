/*
 * Drives the app's pipe client and rule helpers the way the app does. All four classes share the
 * "service" collection, so xUnit does not run them in parallel, which matters because they share
 * SingletonApp.dradetraPipe, the app settings and the temporary .ovpn file. AppPipeTests shares
 * one ServiceProcess fixture across its tests and disposes and clears the singleton pipe after
 * each test; AppServiceClosedTests starts its own service so it can stop it. AppRulesTests needs
 * no service and checks the server list, best-server choice, version check and encrypted settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using dradetra.Core.OpenVPN;
using dradetra.Core.OpenVPN.Enums;
using dradetra.Core.PipeService;
using dradetra.Services.DTOs.Shared;
using dradetra.Util;
using dradetra.Util.ExtensionMethods.Mapper;
using dradetra.Util.Security;
using dradeTra.SharedKernel;
using Xunit;

namespace dradeTra.Tests
{
    [Collection("service")]
    public class AppPipeTests : IClassFixture<ServiceProcess>, IDisposable
    {
        /// <summary>
        /// Runs after each test: the pipe is disposed and the singleton set to null, so handlers a
        /// test attached to it do not reach the next test.
        /// </summary>
        public void Dispose()
        {
            SingletonApp.dradetraPipe.Dispose();
            SingletonApp.dradetraPipe = null;
        }

        [Fact]
        public async Task Connect_sequence_of_the_main_view_model_reaches_the_server()
        {
            var pipe = SingletonApp.dradetraPipe;
            var disconnected = new TaskCompletionSource<bool>();
            pipe.OnDisconnected += info => disconnected.TrySetResult(true);

            Assert.Equal("127.0.0.11", await Connect(pipe));
            Assert.Equal(ConnectionStates.Connected, pipe.OpenVpn_GetConnectionState(out bool isError));

            Assert.True(await pipe.OpenVpn_Disconnect());
            Assert.True(await PipeServiceTests.WithTimeout(disconnected.Task));
            Assert.Equal(ConnectionStates.Disconnected, pipe.OpenVpn_GetConnectionState(out isError));
            Assert.False(isError);
        }

        [Fact]
        public async Task After_OpenVpn_Dispose_no_handler_runs_for_the_disconnect_it_causes()
        {
            var pipe = SingletonApp.dradetraPipe;
            int disconnects = 0;
            pipe.OnDisconnected += info => disconnects++;
            await Connect(pipe);

            // OpenVpn_Dispose ends the connection itself; the one-second wait gives a late
            // OnDisconnected time to arrive, and the counter must stay at zero.
            pipe.OpenVpn_Dispose(out bool isError);
            Assert.False(isError);
            await Task.Delay(1000);
            Assert.Equal(0, disconnects);
        }

        /// <summary>The main view model's connect sequence; returns the server that the service reports.</summary>
        private static async Task<string> Connect(dradetraPipeClient pipe)
        {
            // TrySetResult keeps only the first OnConnected, so a repeated event does not throw.
            var connected = new TaskCompletionSource<string>();
            pipe.OnConnected += ip => connected.TrySetResult(ip);
            // Port 443 and the TCP protocol must appear in the written .ovpn as "proto tcp" and
            // one "remote <ip> 443" line per IP, in input order.
            var settings = new SettingsDto { openvpn_port = 443 };
            settings._SetProtocol("OpenVPN_TCP");
            dradetraOpenVPN.Write_ovpn(settings, new[] { "127.0.0.11", "127.0.0.12" });
            var ovpn = File.ReadAllLines(SettingApp.Temp_ovpn());
            Assert.Contains("proto tcp", ovpn);
            Assert.Equal(new[] { "remote 127.0.0.11 443", "remote 127.0.0.12 443" }, ovpn.Where(l => l.StartsWith("remote ")));

            // The steps run in this order, Constructor, then Configuration with the OpenVPN path
            // and .ovpn file, then Start and Connect, and each must succeed before the next.
            pipe.OpenVpn_Constructor("user@example.com", "secret", "3", "False", out bool isError);
            Assert.False(isError);
            pipe.OpenVpn_Configuration(SettingApp.OpenVpn_Path, SettingApp.Temp_ovpn(), out isError);
            Assert.False(isError);
            Assert.True(await pipe.OpenVpn_Start());
            Assert.True(await pipe.OpenVpn_Connect());
            return await PipeServiceTests.WithTimeout(connected.Task);
        }

        [Fact]
        public void Service_states_map_to_the_app_states()
        {
            // Idle, Configured and Disconnected all mean no tunnel and map to Disconnected; both
            // connecting states map to Waiting.
            Assert.Equal(ConnectionStates.Disconnected, VpnState.Idle.ToConnectionState());
            Assert.Equal(ConnectionStates.Disconnected, VpnState.Configured.ToConnectionState());
            Assert.Equal(ConnectionStates.Disconnected, VpnState.Disconnected.ToConnectionState());
            Assert.Equal(ConnectionStates.Waiting, VpnState.Connecting.ToConnectionState());
            Assert.Equal(ConnectionStates.Waiting, VpnState.Reconnecting.ToConnectionState());
            Assert.Equal(ConnectionStates.Connected, VpnState.Connected.ToConnectionState());
            Assert.Equal(ConnectionStates.Exiting, VpnState.Disconnecting.ToConnectionState());
            Assert.Equal(ConnectionStates.Corrupted, VpnState.Faulted.ToConnectionState());
        }
    }

    [Collection("service")]
    public class AppServiceClosedTests
    {
        [Fact]
        public async Task Service_going_raises_OnServiceClosed_and_calls_fail()
        {
            var closed = new TaskCompletionSource<bool>();
            // A ServiceProcess of its own, not a fixture, so this test can stop it without
            // affecting other tests.
            using (var service = new ServiceProcess())
            {
                var pipe = SingletonApp.dradetraPipe;
                pipe.OnServiceClosed += info => closed.TrySetResult(true);
                pipe.OpenVpn_Constructor("user@example.com", "secret", "3", "False", out bool isError);
                Assert.False(isError);

                // After TERM the pipe must raise OnServiceClosed, the process must exit within 10
                // s, later calls report isError, and ResetInitClientService returns false.
                service.Signal("TERM");
                Assert.True(await PipeServiceTests.WithTimeout(closed.Task));
                Assert.True(service.Process.WaitForExit(10000));
                pipe.OpenVpn_GetConnectionState(out isError);
                Assert.True(isError);
                Assert.False(pipe.ResetInitClientService());
            }
            // Clears the singleton as AppPipeTests.Dispose does, so later tests do not get this
            // closed pipe.
            SingletonApp.dradetraPipe.Dispose();
            SingletonApp.dradetraPipe = null;
        }
    }

    [Collection("service")]
    public class AppRulesTests
    {
        /// <summary>
        /// Only version varies between calls; the countries cover levels 1 and 2, a negative level
        /// with IPs, null IPs and level -10.
        /// </summary>
        private static ApplicationDataDto Data(string version = null) => new ApplicationDataDto
        {
            version = version,
            countries = new[]
            {
                new CountryDto { name = "Germany", ips = new[] { "127.0.0.11" }, connection_level = 1, group = "Europe" },
                new CountryDto { name = "Netherlands", ips = new[] { "127.0.0.13" }, connection_level = 2, group = "Europe" },
                new CountryDto { name = "Japan", ips = new[] { "127.0.0.31" }, connection_level = -1, group = "Europe" },
                new CountryDto { name = "Canada", ips = null, connection_level = 5 },
                new CountryDto { name = "France", ips = new[] { "127.0.0.15" }, connection_level = -10, group = "Europe" },
            }.ToList()
        };

        [Fact]
        public void Server_list_has_groups_first_and_the_best_usable_server()
        {
            var items = Data().ToCountryServerItems().ToList();
            // Group items come first, named from the group plus " Servers", then the countries in
            // input order; Canada has no group and adds no group item.
            Assert.Equal(new[] { "Europe Servers", "Germany", "Netherlands", "Japan", "Canada", "France" }, items.Select(i => i.Name));
            // Japan (premium-only) and France (unavailable) cannot be chosen, so the group leaves them out.
            Assert.Equal(new[] { "127.0.0.11", "127.0.0.13" }, items[0].IPs);
            // items[4] is Canada, whose null ips comes out as an empty list.
            Assert.Empty(items[4].IPs);
            // Canada has no IPs, Japan is premium-only: the best is the first of level 2.
            Assert.Same(items[0], items.GetBestServerOrDefault());
            // Skipping three items leaves Japan, Canada and France, none usable, so the result is
            // null.
            Assert.Null(items.Skip(3).GetBestServerOrDefault());
        }

        public AppRulesTests()
        {
            // Mono's settings file keeps empty values for settings never read before a save.
            dradetra.Properties.Settings.Default.Reset();
        }

        [Fact]
        public void Version_check_compares_with_the_app_version()
        {
            // CheckVersion passes when the server version equals the app's "1.0.0" or is null, and
            // fails for "1.0.1".
            Assert.Equal("1.0.0", dradetra.Properties.Settings.Default.Version);
            Assert.True(Data("1.0.0").CheckVersion());
            Assert.True(Data(null).CheckVersion());
            Assert.False(Data("1.0.1").CheckVersion());
        }

        [Fact]
        public void Secure_settings_round_trip_encrypted()
        {
            SecureSettingApp.SaveEmail("someone@example.com");
            SecureSettingApp.SaveIsPremium(true);
            Assert.Equal("someone@example.com", SecureSettingApp.GetEmail());
            Assert.Equal("True", SecureSettingApp.GetIsPremium());
            // The raw stored setting must not hold the plain email; saving null reads back as an
            // empty string.
            Assert.DoesNotContain("someone", dradetra.Properties.Settings.Default.email);
            SecureSettingApp.SaveEmail(null);
            Assert.Equal(string.Empty, SecureSettingApp.GetEmail());
        }
    }
}
