/*
 * Checks for a network adapter by name and creates one by running tapctl and waiting for it to
 * exit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;

namespace dradeTra.Core.OpenVPN.Setup
{
    /// <summary>
    /// Finds the TAP adapter by name and creates it with OpenVPN's tapctl.
    /// </summary>
    public static class TapDeviceApp
    {
        public static bool GetIfExistTap(string name)
        {
            // The name match ignores case; with no match, or no adapters at all, the result is
            // false.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static void CreateTap(string tapctlPath, string name)
        {
            var startInfo = new ProcessStartInfo(tapctlPath, $"create --name \"{name}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // Blocks until tapctl ends; its exit code is not read, so success is known only by
            // checking again with GetIfExistTap.
            using (var process = Process.Start(startInfo))
                process.WaitForExit();
        }
    }
}
