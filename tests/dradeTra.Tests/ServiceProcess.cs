/*
 * Starts the service executable as a separate process for the end-to-end tests and stops it again,
 * with helpers that run command-line programs and send Unix signals. The static constructor copies
 * the openvpn and tapctl programs from stubs/bin to SettingApp's paths once per run. Each instance
 * then starts dordaVel.exe with stubs/bin first on PATH and its own NETSH_STATE file, and waits
 * until the service's pipe answers. EventLog subscribes to an RpcClient and lets a test wait, in
 * arrival order, for pushed events by method name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using dradeTra.Core.PipeService;
using dradetra.Util;
using dradeTra.SharedKernel;
using Xunit;

namespace dradeTra.Tests
{
    /// <summary>
    /// Classes in this collection run one after another, since they all use the one fixed pipe name
    /// dradeTraPipe and cannot have two services at once.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection { }

    /// <summary>The built dordaVel.exe run as a process, with the stand-ins of stubs/bin on its PATH.</summary>
    public sealed class ServiceProcess : IDisposable
    {
        /// <summary>
        /// Static fields initialize in textual order, so Root is set before StubBin uses it, and
        /// both are set before the static constructor body runs.
        /// </summary>
        public static readonly string Root = FindRoot();
        public static readonly string StubBin = Path.Combine(Root, "stubs", "bin");
        /// <summary>
        /// A per-instance file path handed to the service's environment; tests read firewall state
        /// back by running netsh with the same value.
        /// </summary>
        public readonly string NetshState = Path.Combine(Path.GetTempPath(), "netsh-" + Guid.NewGuid().ToString("N"));
        public readonly Process Process;

        // The OpenVPN programs beside the service, which shares this folder with the app: here the stand-ins.
        static ServiceProcess()
        {
            // The copies overwrite, so files left from an earlier run are replaced.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingApp.OpenVpn_Path));
            File.Copy(Path.Combine(StubBin, "openvpn"), SettingApp.OpenVpn_Path, true);
            File.Copy(Path.Combine(StubBin, "tapctl"), SettingApp.TapCtl_Path, true);
        }

        public ServiceProcess()
        {
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dordaVel.exe"))
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetTempPath()
            };
            // Putting StubBin first makes programs found by name resolve to stubs/bin before the
            // system's own; setting EnvironmentVariables needs UseShellExecute false.
            start.EnvironmentVariables["PATH"] = StubBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["NETSH_STATE"] = NetshState;
            Process = Process.Start(start);
            // Kept open: a client that leaves at once can race the pipe's next listener under Mono.
            for (int i = 0; !_probe.ConnectAsync(500).Result; i++)
                if (i > 40 || Process.HasExited) throw new InvalidOperationException("dordaVel did not start");
        }

        /// <summary>
        /// Field initializers run before the constructor body, so _probe exists when the loop above
        /// uses it although it is declared below. That loop throws after the 42nd failed attempt (i
        /// from 0 to 41), each waiting up to 500 ms.
        /// </summary>
        private readonly RpcClient _probe = new RpcClient("dradeTraPipe");

        public static string Run(string program, string arguments, string netshState = null)
        {
            // Only standard output is redirected so it can be returned; error output stays on the
            // console.
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            if (netshState != null) start.EnvironmentVariables["NETSH_STATE"] = netshState;
            using (var p = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a child that writes a lot from
                // blocking on a full pipe while this side waits for it to exit.
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>Polled: Mono's WaitForExit returns at once for a process that is not its child.</summary>
        public static bool Ends(Process process)
        {
            // At most 100 checks 100 ms apart, about ten seconds, before the method gives up with
            // false.
            for (int i = 0; i < 100 && !process.HasExited; i++)
                Thread.Sleep(100);
            return process.HasExited;
        }

        /// <summary>
        /// Runs the kill command, e.g. Signal("TERM") runs kill -TERM with the service's pid, so
        /// this needs a Unix-like host.
        /// </summary>
        public void Signal(string signal) => Run("kill", $"-{signal} {Process.Id}");

        public void Dispose()
        {
            // TERM first lets the service shut down its own work; KILL is sent only if it still
            // runs after 10 seconds, then up to 5 more seconds are allowed.
            if (!Process.HasExited)
            {
                Signal("TERM");
                if (!Process.WaitForExit(10000))
                    Signal("KILL");
                Process.WaitForExit(5000);
            }
            Process.Dispose();
            _probe.Dispose();
        }

        private static string FindRoot()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until a folder holding dradeTra.slnx is found;
            // TrimEnd drops a trailing separator so GetDirectoryName yields the parent and not the
            // same folder.
            while (!File.Exists(Path.Combine(dir, "dradeTra.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }

    /// <summary>Keeps the events the service pushes, in order, and waits for the next of a name.</summary>
    public sealed class EventLog
    {
        /// <summary>
        /// Used both as the lock and as the monitor for Wait and PulseAll, so handlers on the
        /// client's threads and waiting tests share one list.
        /// </summary>
        private readonly List<PipeMessage> _events = new List<PipeMessage>();
        /// <summary>
        /// A cursor shared by all WaitFor calls: events before it are consumed, including events of
        /// other names passed over while searching, so waits must be made in the order the events
        /// arrive.
        /// </summary>
        private int _read;

        public EventLog(RpcClient client)
        {
            // PulseAll wakes every waiting WaitFor so each one rescans from the cursor.
            client.OnEvent += (method, msg) => { lock (_events) { _events.Add(msg); Monitor.PulseAll(_events); } };
        }

        /// <summary>
        /// Takes the same lock that WaitFor already holds when it builds its timeout message;
        /// Monitor locks are reentrant, so this does not block.
        /// </summary>
        public List<string> Methods { get { lock (_events) return _events.Select(e => e.Method).ToList(); } }

        public T WaitFor<T>(string method, int ms = 15000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            lock (_events)
            {
                while (true)
                {
                    // For example, with Connecting then Connected logged, WaitFor(Connected) moves
                    // past Connecting and returns Connected with _read at 2. A later
                    // WaitFor(Connecting) then matches only a new Connecting event.
                    for (; _read < _events.Count; _read++)
                        if (_events[_read].Method == method)
                            return _events[_read++].GetPayload<T>();
                    var left = until - DateTime.UtcNow;
                    // Monitor.Wait releases the lock while waiting and returns false when the
                    // remaining time runs out with no pulse; that case, like a deadline already
                    // past, ends in the timeout.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_events, left))
                        throw new TimeoutException($"no {method}; seen: {string.Join(", ", Methods)}");
                }
            }
        }
    }
}
