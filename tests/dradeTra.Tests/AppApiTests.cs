/*
 * Runs the app's API client against a backend process on a free loopback port and checks login,
 * application data, password change, account deletion, feedback and how failures are labelled.
 * BackendProcess is an xUnit class fixture, so one backend serves every test in AppApiTests and is
 * killed when they finish. Before each test the constructor aims the app's api_url setting at that
 * backend, clears the saved token and builds a fresh client. Most tests start from a new guest
 * account, so they share no user state. The last test instead aims the client at an unused port,
 * then at a listener that answers 500.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using dradetra.Services;
using dradetra.Util.Security;
using Xunit;

namespace dradeTra.Tests
{
    /// <summary>The backend stand-in run as a process on a free port, with the app's api_url pointing at it.</summary>
    public sealed class BackendProcess : IDisposable
    {
        /// <summary>
        /// Base address with a trailing slash; the app's api_url is this plus "api/", and test-only
        /// routes such as test/premium sit directly under it.
        /// </summary>
        public readonly string Url;
        private readonly Process _process;

        public BackendProcess()
        {
            var port = FreePort();
            Url = $"http://127.0.0.1:{port}/";
            _process = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backend.exe"), $"--port {port}") { UseShellExecute = false });
            // Polls until the backend accepts connections: each refused connect sleeps 100 ms
            // while i < 50, so it waits about five seconds; on the 51st refusal the filter is
            // false and the SocketException leaves the constructor, failing the fixture.
            for (int i = 0; ; i++)
            {
                // A successful connect means the backend is listening; the client is disposed as
                // break leaves the using block.
                try { using (var client = new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) when (i < 50) { Thread.Sleep(100); }
            }
            dradetra.Properties.Settings.Default.api_url = Url + "api/";
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port; the listener stops at once
        /// so the number is free for the backend or, in the last test, for nothing at all.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }

    [Collection("service")]
    public class AppApiTests : IClassFixture<BackendProcess>
    {
        private readonly BackendProcess _backend;
        private readonly dradetraAPI _api;

        /// <summary>
        /// xUnit builds this class for every test, so this re-aims api_url (the last test changes
        /// it) and clears the stored token so no login carries over between tests.
        /// </summary>
        public AppApiTests(BackendProcess backend)
        {
            _backend = backend;
            dradetra.Properties.Settings.Default.api_url = backend.Url + "api/";
            SecureSettingApp.SaveToken(null);
            _api = new dradetraAPI();
        }

        /// <summary>
        /// Creates a guest account and logs in with it, asserting both steps; the password is
        /// returned so tests can reuse or change it.
        /// </summary>
        private async Task<(string email, string password)> LoggedInGuest()
        {
            var guest = await _api.GenerateGuestUserAsync();
            Assert.True(guest.IsFine);
            Assert.True((await _api.LoginAsync(guest.Content.email, guest.Content.password)).IsFine);
            return (guest.Content.email, guest.Content.password);
        }

        [Fact]
        public async Task Login_with_the_right_password_keeps_the_token_and_a_wrong_one_gets_the_message()
        {
            var guest = await _api.GenerateGuestUserAsync();
            var login = await _api.LoginAsync(guest.Content.email, guest.Content.password);
            Assert.True(login.IsFine);
            Assert.Equal(guest.Content.user_id, login.Content.user_id);
            // A successful login stores the returned token where GetToken reads it.
            Assert.Equal(login.Content.token, SecureSettingApp.GetToken());

            var wrong = await _api.LoginAsync(guest.Content.email, "wrong");
            Assert.False(wrong.IsFine);
            Assert.True(wrong.Is403_401);
            Assert.Equal("The email or password is incorrect", wrong.ErrorMessage);
        }

        [Fact]
        public async Task Application_data_needs_a_live_token_and_premium_is_set_only_by_a_test_call()
        {
            var (email, _) = await LoggedInGuest();
            var data = await _api.ApplicationDataAsync();
            Assert.True(data.IsFine);
            Assert.False(data.Content.is_premium);
            Assert.Equal("OpenVPN_TCP", data.Content.protocol);
            Assert.Equal(4, data.Content.countries.Count);

            // Premium can only be granted through the backend's test route, keyed by the guest's
            // email; expires_date_ms 86400000 is one day in milliseconds and must come back
            // unchanged.
            using (var web = new WebClient())
                web.UploadString(_backend.Url + "test/premium", $"{{\"email\":\"{email}\",\"is_premium\":true,\"expires_date_ms\":86400000}}");
            data = await _api.ApplicationDataAsync();
            Assert.True(data.Content.is_premium);
            Assert.Equal(86400000, data.Content.expires_date_ms);

            // The token is kept across logout and put back, so the final 401/403 shows the server
            // itself has ended that token, not only the client.
            var token = SecureSettingApp.GetToken();
            Assert.True((await _api.LogoutAsync()).IsFine);
            Assert.True((await _api.ApplicationDataAsync()).Is403_401);
            SecureSettingApp.SaveToken(token);
            var ended = await _api.ApplicationDataAsync();
            Assert.True(ended.Is403_401);
            Assert.False(ended.IsFine);
        }

        [Fact]
        public async Task Change_password_checks_the_old_one_then_login_takes_the_new_one()
        {
            var (email, password) = await LoggedInGuest();
            // A wrong old password fails with IsAuth set and leaves the password unchanged, as the
            // later login with the old one before the change would show.
            var wrong = await _api.ChangePasswordAsync("wrong", "n3w-pass", "n3w-pass");
            Assert.False(wrong.IsFine);
            Assert.True(wrong.IsAuth);

            Assert.True((await _api.ChangePasswordAsync(password, "n3w-pass", "n3w-pass")).IsFine);
            Assert.False((await _api.LoginAsync(email, password)).IsFine);
            Assert.True((await _api.LoginAsync(email, "n3w-pass")).IsFine);
        }

        [Fact]
        public async Task Delete_checks_the_password_then_login_fails()
        {
            var (email, password) = await LoggedInGuest();
            var wrong = await _api.DeleteAsync("wrong");
            Assert.False(wrong.IsFine);
            Assert.True(wrong.IsAuth);

            Assert.True((await _api.DeleteAsync(password)).IsFine);
            Assert.False((await _api.LoginAsync(email, password)).IsFine);
        }

        [Fact]
        public async Task Feedback_is_kept()
        {
            // Runs with no login, since the constructor cleared the token; the server must assign
            // a positive id and echo the text.
            var feedback = await _api.FeedbackAsync("Ann", "ann@example.com", "Works well");
            Assert.True(feedback.IsFine);
            Assert.True(feedback.Content.id > 0);
            Assert.Equal("Works well", feedback.Content.content);
        }

        [Fact]
        public async Task Nothing_listening_is_no_network_and_a_server_error_keeps_the_network()
        {
            // The port from FreePort is released, so nothing listens there and the request fails
            // with IsNetworkAvailable false.
            var port = BackendProcess.FreePort();
            dradetra.Properties.Settings.Default.api_url = $"http://127.0.0.1:{port}/api/";
            using (var api = new dradetraAPI())
            {
                var result = await api.ApplicationDataAsync();
                Assert.True(result.HasException);
                Assert.True(result.IsHttpException);
                Assert.False(result.IsNetworkAvailable);
                Assert.False(result.IsFine);
            }

            // The same port now gets a listener that answers one request with 500: the failure is
            // still an HTTP exception, but the network counts as available and IsAuth is set.
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // GetContext blocks, so it runs on a pool thread; awaiting serve afterwards surfaces
            // any error from it.
            var serve = Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.StatusCode = 500;
                context.Response.Close();
            });
            using (var api = new dradetraAPI())
            {
                var result = await api.ApplicationDataAsync();
                Assert.True(result.HasException);
                Assert.True(result.IsHttpException);
                Assert.True(result.IsNetworkAvailable);
                Assert.True(result.IsAuth);
            }
            await serve;
            listener.Stop();
        }
    }
}
