/*
 * Runs as the Windows service side of the VPN client and answers requests that arrive over a named
 * pipe. The constructor registers one handler per pipe method on the RPC server and subscribes to
 * both tunnels' events, so everything is wired before StartAsync opens the pipe. Handlers drive
 * the OpenVPN and WireGuard tunnels, the firewall kill switch, the TAP adapter and logon startup
 * entries, while tunnel state changes flow back to clients as pushed events. StopAsync and Dispose
 * tear down both tunnels and the pipe.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Task = System.Threading.Tasks.Task;
using dradeTra.Core.dordaVel.Configuration;
using dradeTra.Core.OpenVPN;
using dradeTra.Core.OpenVPN.Setup;
using dradeTra.Core.PipeService;
using dradeTra.Core.WireGuard;
using dradeTra.SharedKernel;
using dradeTra.SharedKernel.Dto;

namespace dradeTra.Core.dordaVel.Core
{
    /// <summary>
    /// Owns one RPC server and exactly one instance of each tunnel type, so every client sees and
    /// controls the same two tunnels.
    /// </summary>
    internal sealed class dordaVelHost : IAsyncService, IDisposable
    {
        /// <summary>
        /// Used as the HKLM Run value name, the scheduled task name and the TAP adapter name, so
        /// all three must stay in step.
        /// </summary>
        public const string AppName = "dradeTra";
        // Programs run from the service's own folder (the OpenVPN ones from its OpenVPN folder) and
        // the .ovpn lives in its temp folder: of a path that a client sends only the file name counts.
        private static readonly string OpenVpnDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpenVPN");

        private readonly RpcServer _rpc;
        private readonly OpenVpnTunnel _openVpn = new OpenVpnTunnel();
        private readonly WireGuardTunnel _wireGuard = new WireGuardTunnel();
        /// <summary>
        /// Set to 1 through Interlocked.Exchange in Dispose so teardown runs at most once even if
        /// two threads call it.
        /// </summary>
        private int _disposed;

        public dordaVelHost()
        {
            _rpc = new RpcServer(WindowsServiceConfig.NamedPipeName);
            RegisterHandlers();
            WireTunnelEvents();
        }

        /// <summary>
        /// Appends to a fixed boot log before and after starting the pipe server. A throw from
        /// _rpc.Start is written to that log and not rethrown, so the returned task completes
        /// either way.
        /// </summary>
        public Task StartAsync()
        {
            try
            {
                File.AppendAllText(@"C:\Windows\Temp\dradetra_service_boot.log",
                    $"[{DateTime.Now:O}] StartAsync called, pid={Process.GetCurrentProcess().Id}\n");
            }
            catch { }

            try
            {
                _rpc.Start();
                File.AppendAllText(@"C:\Windows\Temp\dradetra_service_boot.log",
                    $"[{DateTime.Now:O}] _rpc.Start() returned\n");
            }
            catch (Exception ex)
            {
                File.AppendAllText(@"C:\Windows\Temp\dradetra_service_boot.log",
                    $"[{DateTime.Now:O}] _rpc.Start() THREW: {ex}\n");
            }

            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            // Each tunnel is disconnected synchronously in its own try, so a failure in one does
            // not skip the other or the pipe disposal.
            try { _openVpn.DisconnectAsync().GetAwaiter().GetResult(); } catch { }
            try { _wireGuard.DisconnectAsync().GetAwaiter().GetResult(); } catch { }
            _rpc.Dispose();
            return Task.CompletedTask;
        }

        private void RegisterHandlers()
        {
            _rpc.Register(PipeMethods.Ping, (req, ct) =>
                Task.FromResult(PipeMessage.Success(req.Id, new BoolPayload { Value = true })));

            _rpc.Register(PipeMethods.StartupIsRegistered, (req, ct) =>
            {
                // If the Run key is missing, key is null and the result is false rather than an
                // exception.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                {
                    bool exists = key?.GetValue(AppName) != null;
                    return Task.FromResult(PipeMessage.Success(req.Id, new BoolPayload { Value = exists }));
                }
            });

            _rpc.Register(PipeMethods.StartupAdd, (req, ct) =>
            {
                // With no payload, ExecutablePath is null, AddToStartup returns false and the
                // client gets a Fail reply.
                var payload = req.GetPayload<StartupAddPayload>();
                return Task.FromResult(AddToStartup(payload?.ExecutablePath)
                    ? PipeMessage.Success(req.Id) : PipeMessage.Fail(req.Id, "startup registration failed"));
            });

            _rpc.Register(PipeMethods.StartupRemove, (req, ct) =>
            {
                return Task.FromResult(RemoveFromStartup()
                    ? PipeMessage.Success(req.Id) : PipeMessage.Fail(req.Id, "startup removal failed"));
            });

            _rpc.Register(PipeMethods.KillSwitchSet, (req, ct) =>
            {
                var payload = req.GetPayload<KillSwitchPayload>();
                // Only an explicit Enabled=true blocks traffic; a missing payload or false lifts
                // the kill switch.
                if (payload != null && payload.Enabled)
                    FirewallManager.Block_Inbound_Outbound();
                else
                    FirewallManager.Allow_Inbound_Outbound();
                return Task.FromResult(PipeMessage.Success(req.Id));
            });

            _rpc.Register(PipeMethods.TapEnsure, (req, ct) =>
            {
                var payload = req.GetPayload<TapEnsurePayload>();
                string tapName = AppName;
                bool exists;
                // The adapter is created only when absent, and the result is checked again
                // afterwards, so Exists reports whether creation worked, while the reply itself is
                // always Success.
                if (TapDeviceApp.GetIfExistTap(tapName))
                {
                    exists = true;
                }
                else
                {
                    // Only the file name of the client's tapctl path is kept, and it is resolved
                    // inside the service's OpenVPN folder.
                    TapDeviceApp.CreateTap(Inside(OpenVpnDirectory, payload?.TapCtlPath), tapName);
                    exists = TapDeviceApp.GetIfExistTap(tapName);
                }
                return Task.FromResult(PipeMessage.Success(req.Id, new TapEnsureResult { Exists = exists }));
            });

            _rpc.Register(PipeMethods.OpenVpnConfigure, (req, ct) =>
            {
                var payload = req.GetPayload<OpenVpnConfigurePayload>();
                _openVpn.Configure(Inside(OpenVpnDirectory, payload.OpenVpnPath), Inside(Path.GetTempPath(), payload.OvpnPath), payload.Username, payload.Password,
                                   payload.MaxRetries, payload.EnableSmartCard);
                return Task.FromResult(PipeMessage.Success(req.Id));
            });

            _rpc.Register(PipeMethods.OpenVpnConnect, async (req, ct) =>
            {
                // Allow_Inbound_Outbound resets outbound policy to allow and deletes the kill
                // switch rules before connecting. Under a blocking policy the tunnel could not
                // reach its server. Connect and reconnect therefore always lift the kill switch,
                // while disconnect leaves the firewall unchanged.
                FirewallManager.Allow_Inbound_Outbound();
                await _openVpn.ConnectAsync(ct).ConfigureAwait(false);
                return PipeMessage.Success(req.Id);
            });

            _rpc.Register(PipeMethods.OpenVpnDisconnect, async (req, ct) =>
            {
                await _openVpn.DisconnectAsync(ct).ConfigureAwait(false);
                return PipeMessage.Success(req.Id);
            });

            _rpc.Register(PipeMethods.OpenVpnReconnect, async (req, ct) =>
            {
                FirewallManager.Allow_Inbound_Outbound();
                await _openVpn.ReconnectAsync(ct).ConfigureAwait(false);
                return PipeMessage.Success(req.Id);
            });

            _rpc.Register(PipeMethods.OpenVpnGetState, (req, ct) =>
                Task.FromResult(PipeMessage.Success(req.Id, new StatePayload { State = _openVpn.State })));

            _rpc.Register(PipeMethods.OpenVpnClearFault, (req, ct) =>
            {
                _openVpn.ClearFault();
                return Task.FromResult(PipeMessage.Success(req.Id));
            });

            _rpc.Register(PipeMethods.OpenVpnWriteOvpn, (req, ct) =>
            {
                var payload = req.GetPayload<OpenVpnWriteOvpnPayload>();
                // Overwrites any file of that name in the temp folder. Null contents produce an
                // empty file.
                File.WriteAllText(Inside(Path.GetTempPath(), payload.Path), payload.Contents ?? string.Empty);
                return Task.FromResult(PipeMessage.Success(req.Id));
            });

            _rpc.Register(PipeMethods.WireGuardConfigure, (req, ct) =>
            {
                var payload = req.GetPayload<WireGuardConfigurePayload>();
                // Unlike the OpenVPN handler, the configuration is passed through without any path
                // handling.
                _wireGuard.Configure(payload.Configuration, payload.MaxRetries);
                return Task.FromResult(PipeMessage.Success(req.Id));
            });

            _rpc.Register(PipeMethods.WireGuardConnect, async (req, ct) =>
            {
                FirewallManager.Allow_Inbound_Outbound();
                await _wireGuard.ConnectAsync(ct).ConfigureAwait(false);
                return PipeMessage.Success(req.Id);
            });

            _rpc.Register(PipeMethods.WireGuardDisconnect, async (req, ct) =>
            {
                await _wireGuard.DisconnectAsync(ct).ConfigureAwait(false);
                return PipeMessage.Success(req.Id);
            });

            _rpc.Register(PipeMethods.WireGuardReconnect, async (req, ct) =>
            {
                FirewallManager.Allow_Inbound_Outbound();
                await _wireGuard.ReconnectAsync(ct).ConfigureAwait(false);
                return PipeMessage.Success(req.Id);
            });

            _rpc.Register(PipeMethods.WireGuardGetState, (req, ct) =>
                Task.FromResult(PipeMessage.Success(req.Id, new StatePayload { State = _wireGuard.State })));

            _rpc.Register(PipeMethods.WireGuardClearFault, (req, ct) =>
            {
                _wireGuard.ClearFault();
                return Task.FromResult(PipeMessage.Success(req.Id));
            });
        }

        private void WireTunnelEvents()
        {
            HookEvents(_openVpn);
            HookEvents(_wireGuard);
        }

        /// <summary>
        /// Forwards all seven tunnel events to clients under matching event method names. Both
        /// tunnels share the same names, and the payload's Protocol field tells clients which
        /// tunnel it was.
        /// </summary>
        private void HookEvents(VpnTunnelBase tunnel)
        {
            tunnel.Connecting += a => Push(PipeMethods.Events.Connecting, a);
            tunnel.Connected += a => Push(PipeMethods.Events.Connected, a);
            tunnel.Reconnecting += a => Push(PipeMethods.Events.Reconnecting, a);
            tunnel.Disconnected += a => Push(PipeMethods.Events.Disconnected, a);
            tunnel.EndOfRetries += a => Push(PipeMethods.Events.EndOfRetries, a);
            tunnel.Faulted += a => Push(PipeMethods.Events.Faulted, a);
            tunnel.Notice += a => Push(PipeMethods.Events.Notice, a);
        }

        private void Push(string method, VpnTunnelEventArgs a)
        {
            // The returned task is not awaited, so raising a tunnel event does not wait on pipe
            // delivery.
            _rpc.PushEventAsync(method, new VpnEventPayload
            {
                State = a.State,
                PublicIp = a.PublicIp,
                Protocol = a.Protocol.ToString(),
                RetryAttempt = a.RetryAttempt,
                MaxRetries = a.MaxRetries,
                Note = a.Note
            });
        }

        /// <summary>
        /// Keeps only the last path segment and joins it to folder. For example,
        /// Inside(@"C:\svc\OpenVPN", @"D:\x\..\openvpn.exe") gives @"C:\svc\OpenVPN\openvpn.exe".
        /// </summary>
        private static string Inside(string folder, string path) => Path.Combine(folder, Path.GetFileName(path));

        /// <summary>
        /// Registers two startup mechanisms: a quoted HKLM Run value and a scheduled task at logon
        /// with the highest run level. The Run value is written first, so if the task step throws,
        /// the method returns false with that value already set. A missing Run key is skipped
        /// silently.
        /// </summary>
        private static bool AddToStartup(string executablePath)
        {
            if (string.IsNullOrEmpty(executablePath))
                return false;
            // Whatever path the client sends, only an executable of that name in the service's own
            // folder is registered.
            executablePath = Inside(AppDomain.CurrentDomain.BaseDirectory, executablePath);
            try
            {
                using (var rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                    rk?.SetValue(AppName, "\"" + executablePath + "\"");

                using (var ts = new TaskService())
                using (var td = ts.NewTask())
                {
                    td.Principal.RunLevel = TaskRunLevel.Highest;
                    td.Triggers.AddNew(TaskTriggerType.Logon);
                    td.Actions.Add(new ExecAction(executablePath, null, null));
                    ts.RootFolder.RegisterTaskDefinition(AppName, td);
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Removes the task, then the Run value. Both calls are told not to fail when the entry is
        /// absent, so removing twice still returns true.
        /// </summary>
        private static bool RemoveFromStartup()
        {
            try
            {
                using (var ts = new TaskService())
                    ts.RootFolder.DeleteTask(AppName, false);
                using (var rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                    rk?.DeleteValue(AppName, false);
                return true;
            }
            catch { return false; }
        }

        public void Dispose()
        {
            // Each dispose sits in its own try so one failure cannot leave the others undisposed.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            try { _openVpn.Dispose(); } catch { }
            try { _wireGuard.Dispose(); } catch { }
            try { _rpc.Dispose(); } catch { }
        }
    }
}
