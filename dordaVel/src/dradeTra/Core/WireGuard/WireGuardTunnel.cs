/*
 * Keeps a WireGuard tunnel up by writing the configuration text to a fixed temp file and having
 * Tunnel.Service.Add start a process for it. ConnectAsync writes the file and starts on a pool
 * thread. The process's Exited event, or an Add that throws, counts as a drop and starts again
 * until the retry count passes MaxRetries. _service, swapped under _gate, marks the live process,
 * so StopService turns the exit that follows into a no-op.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using dradeTra.SharedKernel;

namespace dradeTra.Core.WireGuard
{
    /// <summary>
    /// Brings a WireGuard configuration up through the tunnel service, which runs it as this
    /// program's "/dordaVel &lt;conf&gt; &lt;pid&gt;" child. A child that ends unasked is started
    /// again, up to MaxRetries times.
    /// </summary>
    public sealed class WireGuardTunnel : VpnTunnelBase
    {
        private static readonly Regex EndpointLine = new Regex(@"^\s*Endpoint\s*=\s*\[?(.+?)\]?:\d+\s*$", RegexOptions.Multiline);

        private readonly object _gate = new object();
        /// <summary>
        /// One fixed path in the user's temp folder; it is both the file Add reads and the key
        /// Remove is given.
        /// </summary>
        private readonly string _confPath = Path.Combine(Path.GetTempPath(), "dradeTra.conf");
        private string _conf;
        private Process _service;

        public override VpnProtocols Protocol => VpnProtocols.WireGuard;

        public void Configure(string conf, int maxRetries)
        {
            _conf = conf;
            MaxRetries = maxRetries;
            SetState(VpnState.Configured);
        }

        public override Task ConnectAsync(CancellationToken ct = default)
        {
            if (!State.CanConnect())
                throw new InvalidOperationException($"WireGuard cannot connect while {State}");
            ResetRetryCounter();
            RaiseConnecting();
            // Written before the task starts, so a write failure throws to the caller directly
            // instead of inside the returned task.
            File.WriteAllText(_confPath, _conf ?? string.Empty);
            // Add runs on a pool thread; the returned task ends when StartService returns.
            return Task.Run(() => StartService());
        }

        public override Task DisconnectAsync(CancellationToken ct = default)
        {
            StopService();
            if (State != VpnState.Idle)
                RaiseDisconnected();
            return Task.CompletedTask;
        }

        protected override void DisposeCore() => StopService();

        private void StartService()
        {
            Process service;
            // An Add that throws is handled like a drop, so it uses up one retry and may try again
            // at once.
            try { service = Tunnel.Service.Add(_confPath); }
            catch (Exception)
            {
                Dropped();
                return;
            }
            lock (_gate) _service = service;
            service.Exited += (s, e) =>
            {
                lock (_gate)
                {
                    // Only the live process counts; after StopService its exit is ignored and
                    // nothing is retried.
                    if (!ReferenceEquals(service, _service))
                        return;
                    _service = null;
                }
                Dropped();
            };
            // Connected is raised as soon as the process is started, with the Endpoint host from
            // the conf text as address.
            RaiseConnected(EndpointLine.Match(_conf).Groups[1].Value);
        }

        private void Dropped()
        {
            // Dropped and StartService call each other, so repeated Add failures loop until the
            // retry count passes MaxRetries and end with EndOfRetries and Disconnected.
            if (BumpRetryCounter() <= MaxRetries)
            {
                RaiseReconnecting();
                StartService();
            }
            else
            {
                RaiseEndOfRetries();
                RaiseDisconnected();
            }
        }

        private void StopService()
        {
            Process service;
            lock (_gate)
            {
                service = _service;
                _service = null;
            }
            // Nothing is removed when no process is live, so a second stop does nothing.
            if (service != null)
                Tunnel.Service.Remove(_confPath, true);
        }
    }
}
