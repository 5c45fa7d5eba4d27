// Stand-in for WireGuard's Windows tunnel service (tunnel.dll run under the service manager).
// Add starts this program again as the "/dordaVel <conf> <pid>" child, Run is that child's tunnel
// loop and Remove ends it. The child checks the configuration and holds the tunnel "up" until it is
// removed; it moves no traffic. Marker files beside the configuration carry its state.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tunnel
{
    public static class Service
    {
        private static string UpFile(string configFile) => configFile + ".up";
        private static string StopFile(string configFile) => configFile + ".stop";

        /// <summary>Starts the tunnel child and returns it once the tunnel is up.</summary>
        public static Process Add(string configFile)
        {
            File.Delete(UpFile(configFile));
            File.Delete(StopFile(configFile));
            var child = new Process
            {
                StartInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location,
                    $"/dordaVel \"{configFile}\" {Process.GetCurrentProcess().Id}") { UseShellExecute = false },
                EnableRaisingEvents = true
            };
            child.Start();
            while (!File.Exists(UpFile(configFile)))
            {
                if (child.WaitForExit(100))
                    throw new InvalidOperationException($"tunnel service for {configFile} exited with code {child.ExitCode}");
            }
            return child;
        }

        /// <summary>The child's tunnel loop: returns once the tunnel is removed.</summary>
        public static void Run(string configFile)
        {
            var conf = File.ReadAllText(configFile);
            if (!Regex.IsMatch(conf, @"^\s*\[Interface\]", RegexOptions.Multiline) ||
                !Regex.IsMatch(conf, @"^\s*Endpoint\s*=\s*\S+", RegexOptions.Multiline))
                throw new InvalidDataException($"{configFile} has no [Interface] or no peer Endpoint");

            File.WriteAllText(UpFile(configFile), Process.GetCurrentProcess().Id.ToString());
            while (!File.Exists(StopFile(configFile)))
                Thread.Sleep(100);
            File.Delete(StopFile(configFile));
            File.Delete(UpFile(configFile));
        }

        /// <summary>Removes the tunnel; with waitForStop, returns once its child has ended.</summary>
        public static void Remove(string configFile, bool waitForStop)
        {
            int pid = 0;
            if (File.Exists(UpFile(configFile)))
                int.TryParse(File.ReadAllText(UpFile(configFile)), out pid);
            File.WriteAllText(StopFile(configFile), string.Empty);
            if (!waitForStop || pid == 0)
                return;
            try
            {
                var child = Process.GetProcessById(pid);
                for (int i = 0; i < 100 && !child.HasExited; i++)
                    Thread.Sleep(100);
            }
            catch (ArgumentException) { }
        }
    }
}
