/*
 * Configures and runs the process as a Windows service through Topshelf, wiring its start and stop
 * to dordaVelHost's asynchronous methods. HostFactory.Run blocks until the host ends, and its
 * result becomes the process exit code.
 */
using System;
using Topshelf;

namespace dradetra.Core.dordaVel.Configuration
{
    internal static class WindowsServiceConfig
    {
        internal const string ServiceName = "dordaVel";
        internal const string NamedPipeName = "dradetraPipe";
        internal const string ServiceDescription = "dordaVel processes commands that require permanent work within the computer with a high level of administration, such as openvpn demand and Schdeual Task, use NamedPipe as communication server and other dradetra apps";
        internal static void Config(string[] args)
        {
            // TopshelfExitCode is an enum, so the cast gives the numeric code that the process
            // reports.
            Environment.ExitCode = (int)HostFactory.Run(
            x => {

                x.Service<dradeTra.Core.dordaVel.Core.dordaVelHost>(s =>
                    {
                        s.ConstructUsing(name => new dradeTra.Core.dordaVel.Core.dordaVelHost());
                        // Topshelf's start and stop callbacks are synchronous, so the tasks are
                        // waited on here, and GetResult rethrows the original exception rather
                        // than an AggregateException.
                        s.WhenStarted(tc => tc.StartAsync().GetAwaiter().GetResult());
                        s.WhenStopped(tc => tc.StopAsync().GetAwaiter().GetResult());
                        x.OnException((e) => { });
                    });
                    x.EnableServiceRecovery(r => {
                        // Restarts apply only to crashes: the first two failures restart at once,
                        // the third after one minute, and the failure count resets after one day.
                        r.OnCrashOnly();
                        r.RestartService(0);
                        r.RestartService(0);
                        r.RestartService(1);
                        r.SetResetPeriod(1);
                    });
                    // Runs under the LocalSystem account and starts when the machine boots, with
                    // no user signed in.
                    x.RunAsLocalSystem();
                    x.StartAutomatically();
                    x.SetDescription(ServiceDescription);
                    x.SetDisplayName(ServiceName);
                    x.SetServiceName(ServiceName);
                });
        }

        private static string ToFullException(this Exception exception)
        {
            string FullMessage = string.Empty;
            string Recursive(Exception deep)
            {
                FullMessage += Environment.NewLine + deep.ToString() + " " + deep.Message;
                if (deep.InnerException == null)
                {
                    return FullMessage;
                }
                return Recursive( deep.InnerException);
            }
            return Recursive(exception);
        }
    }
}
