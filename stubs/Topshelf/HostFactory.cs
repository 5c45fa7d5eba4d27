// Stand-in for the Topshelf service host (not served here). It runs the configured service in the
// console until Ctrl+C or SIGTERM, then stops it. Installing or uninstalling needs Windows' service
// manager, which this stand-in does not have. Only the members that WindowsServiceConfig calls exist.
using System;
using System.Linq;
using Mono.Unix;
using Mono.Unix.Native;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1,
        NotRunningOnWindows = 11,
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            var verb = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault()?.ToLowerInvariant();
            if (verb == "install" || verb == "uninstall" || verb == "start" || verb == "stop")
            {
                Console.Error.WriteLine($"'{verb}' of service {host.ServiceName} needs Windows' service manager; run without arguments to host it in the console.");
                return TopshelfExitCode.NotRunningOnWindows;
            }
            return host.RunInConsole();
        }
    }

    public sealed class HostConfigurator
    {
        private Action<Exception> _onException = e => Console.Error.WriteLine(e);
        private Func<bool> _start, _stop;
        internal string ServiceName { get; private set; }

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            T instance = null;
            _start = () => Guard(() => service.Started(instance = service.Construct(ServiceName)));
            _stop = () => Guard(() => service.Stopped(instance));
        }

        public void OnException(Action<Exception> handler) => _onException = handler;
        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure) => configure(new ServiceRecoveryConfigurator());
        public void RunAsLocalSystem() { }
        public void StartAutomatically() { }
        public void SetDescription(string description) { }
        public void SetDisplayName(string name) { }
        public void SetServiceName(string name) => ServiceName = name;

        internal TopshelfExitCode RunInConsole()
        {
            Console.WriteLine($"{ServiceName} running in the console; Ctrl+C or SIGTERM stops it.");
            if (!_start()) return TopshelfExitCode.AbnormalExit;
            using (var stop = new UnixSignal(Signum.SIGTERM))
            using (var interrupt = new UnixSignal(Signum.SIGINT))
                UnixSignal.WaitAny(new[] { stop, interrupt });
            return _stop() ? TopshelfExitCode.Ok : TopshelfExitCode.AbnormalExit;
        }

        private bool Guard(Action callback)
        {
            try { callback(); return true; }
            catch (Exception e) { _onException(e); return false; }
        }
    }

    public sealed class ServiceConfigurator<T> where T : class
    {
        internal Func<string, T> Construct { get; private set; }
        internal Action<T> Started { get; private set; } = _ => { };
        internal Action<T> Stopped { get; private set; } = _ => { };

        public void ConstructUsing(Func<string, T> factory) => Construct = factory;
        public void WhenStarted(Action<T> start) => Started = start;
        public void WhenStopped(Action<T> stop) => Stopped = stop;
    }

    public sealed class ServiceRecoveryConfigurator
    {
        public void OnCrashOnly() { }
        public void RestartService(int delayInMinutes) { }
        public void SetResetPeriod(int days) { }
    }
}
