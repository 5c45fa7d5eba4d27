/*
 * Runs one OpenVPN process per connection attempt and turns its standard-output log into tunnel
 * state events. Configure stores paths, account and retry limit, and reads the transport from the
 * .ovpn file. Each start writes the account to a fresh temp file passed with --auth-user-pass. Log
 * lines are matched for the peer address, the completion line and AUTH_FAILED, and the null line
 * that ends the log drives OnExited, which restarts the program until the retry count passes
 * MaxRetries. _process, swapped under _gate, names the one live process, so callbacks from a
 * process that was stopped or replaced do nothing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using dradeTra.SharedKernel;

namespace dradeTra.Core.OpenVPN
{
    /// <summary>
    /// Runs the OpenVPN program on a .ovpn file and follows its log on standard output. A program
    /// that exits unasked is started again, up to MaxRetries times.
    /// </summary>
    public sealed class OpenVpnTunnel : VpnTunnelBase
    {
        private static readonly Regex PeerLine = new Regex(@"Peer Connection Initiated with \[AF_INET6?\]\[?([^\]]+?)\]?:\d+");

        /// <summary>
        /// Guards every swap of _process, so StopProgram and OnExited never both claim the same
        /// process.
        /// </summary>
        private readonly object _gate = new object();
        /// <summary>
        /// _credentialsPath is the temp file of the latest start; _remoteIp keeps the last peer
        /// address seen in the log until the completion line reports it.
        /// </summary>
        private string _openVpnPath, _ovpnPath, _username, _password, _credentialsPath, _remoteIp;
        private bool _enableSmartCard;
        /// <summary>
        /// TCP until Configure finds a udp proto line.
        /// </summary>
        private VpnProtocols _protocol = VpnProtocols.OpenVPN_TCP;
        private Process _process;

        public override VpnProtocols Protocol => _protocol;

        public void Configure(string openvpnPath, string ovpnPath, string username, string password, int maxRetries, bool enableSmartCard)
        {
            _openVpnPath = openvpnPath;
            _ovpnPath = ovpnPath;
            _username = username;
            _password = password;
            _enableSmartCard = enableSmartCard;
            MaxRetries = maxRetries;
            // The first line whose first space-separated word is "proto" decides the transport:
            // "proto udp" or "proto udp6" gives OpenVPN_UDP, while a missing file, no proto line
            // or any other value gives OpenVPN_TCP.
            var proto = File.Exists(ovpnPath)
                ? File.ReadLines(ovpnPath).Select(l => l.Trim().Split(' ')).FirstOrDefault(w => w[0] == "proto")
                : null;
            _protocol = proto != null && proto.Length > 1 && proto[1].StartsWith("udp") ? VpnProtocols.OpenVPN_UDP : VpnProtocols.OpenVPN_TCP;
            SetState(VpnState.Configured);
        }

        public override Task ConnectAsync(CancellationToken ct = default)
        {
            if (!State.CanConnect())
                throw new InvalidOperationException($"OpenVPN cannot connect while {State}");
            // Each user connect starts a fresh count, so restarts from an earlier run do not use
            // up this run's MaxRetries.
            ResetRetryCounter();
            RaiseConnecting();
            // A start that throws, such as a missing program, is reported as Disconnected and then
            // Faulted before the exception reaches the caller.
            try { StartProgram(); }
            catch (Exception ex) { RaiseDisconnected(); RaiseFaulted(ex.Message); throw; }
            // Returns as soon as the program is started; Connected arrives later from the log, on
            // the output-reading thread.
            return Task.CompletedTask;
        }

        public override Task DisconnectAsync(CancellationToken ct = default)
        {
            // Clearing _process first turns the killed program's final log line into a no-op in
            // OnExited, so a user disconnect is never retried.
            StopProgram();
            // From Idle no Disconnected is raised, so a disconnect before any connect stays
            // silent.
            if (State != VpnState.Idle)
                RaiseDisconnected();
            return Task.CompletedTask;
        }

        protected override void DisposeCore() => StopProgram();

        private void StartProgram()
        {
            // A new temp file each start; StopProgram and OnExited delete it again.
            _credentialsPath = Path.GetTempFileName();
            // OpenVPN reads the username from the first line and the password from the second;
            // null values become empty lines.
            File.WriteAllText(_credentialsPath, (_username ?? string.Empty) + "\n" + (_password ?? string.Empty) + "\n");
            var arguments = $"--config \"{_ovpnPath}\" --auth-user-pass \"{_credentialsPath}\"";
            // With smart card on, the username also picks the certificate from the Windows
            // certificate store by subject.
            if (_enableSmartCard)
                arguments += $" --cryptoapicert \"SUBJ:{_username}\"";

            // Shell execution stays off because standard output can only be redirected without it.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(_openVpnPath, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                }
            };
            // The end of its log is its exit, read after its last line, so an AUTH_FAILED line is never missed.
            process.OutputDataReceived += (s, e) => { if (e.Data == null) OnExited(process); else OnOutput(process, e.Data); };
            // Published before Start, so the very first log line already passes the
            // ReferenceEquals check in OnOutput.
            lock (_gate) _process = process;
            process.Start();
            // Lines are read on a background thread; OnOutput, OnExited and any restart all run
            // there.
            process.BeginOutputReadLine();
        }

        private void OnOutput(Process process, string line)
        {
            // Lines from a process that has been stopped or replaced are dropped.
            if (!ReferenceEquals(process, _process))
                return;
            var peer = PeerLine.Match(line);
            // The peer line comes before the completion line in the log, so Connected carries the
            // address captured just before.
            if (peer.Success)
                _remoteIp = peer.Groups[1].Value;
            else if (line.Contains("Initialization Sequence Completed"))
                RaiseConnected(_remoteIp);
            else if (line.Contains("AUTH_FAILED"))
            {
                // Stopping first clears _process, so the exit that follows is ignored and an
                // AUTH_FAILED run is never retried; the log line itself becomes the fault note.
                StopProgram();
                RaiseDisconnected();
                RaiseFaulted(line);
            }
        }

        private void OnExited(Process process)
        {
            lock (_gate)
            {
                // Only the current process may start a retry; one that StopProgram already took
                // returns here.
                if (!ReferenceEquals(process, _process))
                    return;
                _process = null;
            }
            DeleteCredentials();
            // The value BumpRetryCounter returns is compared with MaxRetries: if it returns 1, 2,
            // 3 on successive exits and MaxRetries is 2, the first two exits restart the program
            // and the third ends with EndOfRetries and Disconnected.
            if (BumpRetryCounter() <= MaxRetries)
            {
                RaiseReconnecting();
                // The new process is started from the thread that read the old one's log, with a
                // new credentials file.
                StartProgram();
            }
            else
            {
                RaiseEndOfRetries();
                RaiseDisconnected();
            }
        }

        private void StopProgram()
        {
            Process process;
            lock (_gate)
            {
                process = _process;
                _process = null;
            }
            // Kill throws when the process exits in between or cannot be reached; both are taken
            // as the process being gone.
            try { if (process != null && !process.HasExited) process.Kill(); } catch (InvalidOperationException) { } catch (Win32Exception) { }
            DeleteCredentials();
        }

        private void DeleteCredentials()
        {
            // A file still held open is left in place rather than failing the stop.
            try { if (_credentialsPath != null) File.Delete(_credentialsPath); } catch (IOException) { }
        }
    }
}
