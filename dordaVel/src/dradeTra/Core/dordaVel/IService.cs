/*
 * Two service lifecycle contracts, one synchronous and one returning tasks.
 */
using System.Threading.Tasks;

namespace dradeTra.Core.dordaVel
{
    public interface IService
    {
        void Start();
        void Stop();
    }

    public interface IAsyncService
    {
        Task StartAsync();
        Task StopAsync();
    }
}
