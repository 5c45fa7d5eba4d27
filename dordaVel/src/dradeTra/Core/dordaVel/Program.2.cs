/*
 * Entry point that hands control, and its arguments, to the Topshelf service setup.
 */
using dradetra.Core.dordaVel.Configuration;

namespace dradetra.Core.dordaVel
{
    static class Program
    {
        static void Main(string[] args)
        {
            WindowsServiceConfig.Config(args);
        }
    }
}
