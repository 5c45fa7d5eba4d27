/*
 * Hands the process to Topshelf, which builds a dordaVelHost, runs it as an auto-starting
 * LocalSystem service with crash recovery, and turns the run's outcome into the process exit code.
 */
using System;
using Topshelf;
using dradeTra.Core.dordaVel.Core;
using dradeTra.Core.PipeService;

namespace dradeTra.Core.dordaVel.Configuration
{
    internal static class WindowsServiceConfig
    {
        internal const string ServiceName = "dordaVel";
        internal const string NamedPipeName = "dradeTraPipe";
        internal const string ServiceDescription =
            "dradeTra privileged service: handles VPN protocols (OpenVPN/WireGuard), kill-switch, and scheduled-task setup. Communicates with the dradeTra UI app via a named pipe.";

        internal static void Config(string[] args)
        {
            TopshelfExitCode exitCode = HostFactory.Run(x =>
            {
                x.Service<dordaVelHost>(s =>
                {
                    s.ConstructUsing(name => new dordaVelHost());
                    // GetAwaiter().GetResult() blocks until the async start or stop finishes and
                    // rethrows its exception unwrapped, so Topshelf sees the real failure.
                    s.WhenStarted(tc => tc.StartAsync().GetAwaiter().GetResult());
                    s.WhenStopped(tc => tc.StopAsync().GetAwaiter().GetResult());
                });
                x.EnableServiceRecovery(r =>
                {
                    // Only a crash restarts the service: at once after the first two failures,
                    // after one minute on the third, with the count reset after one day.
                    r.OnCrashOnly();
                    r.RestartService(0);
                    r.RestartService(0);
                    r.RestartService(1);
                    r.SetResetPeriod(1);
                });

                x.RunAsLocalSystem();
                x.StartAutomatically();
                x.SetDescription(ServiceDescription);
                x.SetDisplayName(ServiceName);
                x.SetServiceName(ServiceName);
            });

            // The cast makes the process report Topshelf's outcome.
            Environment.ExitCode = (int)exitCode;
        }
    }
}
