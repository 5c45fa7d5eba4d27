/*
 * Declares two service lifecycle contracts: one with task-returning StartAsync and StopAsync, and
 * one with blocking Start and Stop.
 */
using System.Threading.Tasks;

namespace dradetra.Core.dordaVel
{
    public interface IAsyncService
    {
        Task StartAsync();

        Task StopAsync();
    }

    public interface IService
    {
        void Start();
        void Stop();
    }
}
