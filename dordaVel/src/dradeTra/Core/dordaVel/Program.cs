/*
 * Chooses the process role from its arguments: with exactly "/dordaVel", a conf path and a parent
 * process id it runs Tunnel.Service for that conf, and otherwise it hands all arguments to
 * WindowsServiceConfig. In the tunnel role a background thread watches the parent and removes the
 * tunnel once the parent has ended.
 */
using System;
using System.Threading;
using dradeTra.Core.dordaVel.Configuration;

namespace dradeTra.Core.dordaVel
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Case is ignored, so "/DORDAVEL a.conf 1234" also matches; any other argument count
            // goes to the service configuration.
            if (args.Length == 3 && string.Equals(args[0], "/dordaVel", StringComparison.OrdinalIgnoreCase))
            {
                // A background thread never keeps the process alive after Run returns.
                var parentMonitorThread = new Thread(() => MonitorParentProcess(args))
                {
                    IsBackground = true
                };
                parentMonitorThread.Start();

                // Blocks for as long as the tunnel runs.
                Tunnel.Service.Run(args[1]);

                // Wakes the monitor out of Sleep; the resulting ThreadInterruptedException ends it
                // through the empty catch.
                parentMonitorThread.Interrupt();
                return;
            }

            WindowsServiceConfig.Config(args);
        }

        private static void MonitorParentProcess(string[] args)
        {
            try
            {
                var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                // args[2] must be a process id; a bad number or an ended process throws and ends
                // the watch.
                var parentProcess = System.Diagnostics.Process.GetProcessById(int.Parse(args[2]));

                // Only a parent running the same executable is watched; any other process id is
                // left alone.
                if (parentProcess.MainModule.FileName != currentProcess.MainModule.FileName)
                    return;

                // Polled: Mono's WaitForExit returns at once for a process that is not its child.
                while (!parentProcess.HasExited) Thread.Sleep(500);
                // Runs only after the parent has ended, so the tunnel does not outlive the app
                // that started it.
                Tunnel.Service.Remove(args[1], false);
            }
            catch { }
        }
    }
}
