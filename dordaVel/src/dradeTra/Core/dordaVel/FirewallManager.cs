/*
 * Implements the kill switch by running netsh synchronously. Blocking first adds outbound allow
 * rules for this program and for dradeTra.exe in the parent folder, then sets the public and
 * private profiles to block both directions. Allowing restores block-inbound and allow-outbound on
 * both profiles and deletes the allow rule and the two kill switch rules. The program list is
 * resolved once, when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace dradeTra.Core.dordaVel
{
    public class FirewallManager
    {
        /// <summary>
        /// This class only disables and deletes the public and private rules; it never adds them.
        /// </summary>
        private const string RuleName_Public = "i2VPNkillswitch_public";
        private const string RuleName_Private = "i2VPNkillswitch_private";
        private const string RuleName_AllowApp = "i2VPNkillswitch_allow_app";

        /// <summary>
        /// Computed once at type initialisation, so files added later are not picked up until the
        /// process restarts.
        /// </summary>
        private static readonly string[] AllowedPrograms = ResolveAppExePaths();

        private static readonly string deleteAllowApp = @"advfirewall firewall delete rule name=""" + RuleName_AllowApp + @"""";

        private static readonly string allowCommand_public_KillSwitch = @"advfirewall firewall set rule name=""" + RuleName_Public + @""" new enable=no";
        private static readonly string deleteCommand_public_KillSwitch = @"advfirewall firewall delete rule name=""" + RuleName_Public + @"""";

        private static readonly string allowCommand_private_KillSwitch = @"advfirewall firewall set rule name=""" + RuleName_Private + @""" new enable=no";
        private static readonly string deleteCommand_private_KillSwitch = @"advfirewall firewall delete rule name=""" + RuleName_Private + @"""";

        public static void Block_Inbound_Outbound()
        {
            // Each program gets a TCP and a UDP rule under one shared name. Repeated blocks add
            // more copies, and the single delete by name in Allow_Inbound_Outbound clears them
            // all.
            foreach (string str in AllowedPrograms)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    ExecuteNetshCommand(@"advfirewall firewall add rule name=""" + RuleName_AllowApp + @""" dir=out action=allow program=""" + str + @""" protocol=TCP profile=public,private enable=yes");
                    ExecuteNetshCommand(@"advfirewall firewall add rule name=""" + RuleName_AllowApp + @""" dir=out action=allow program=""" + str + @""" protocol=UDP profile=public,private enable=yes");
                }
            }
            // The policy flips to blocking only after the allow rules exist, so the listed
            // programs keep outbound access throughout.
            ExecuteNetshCommand("advfirewall set publicprofile firewallpolicy blockinbound,blockoutbound");
            ExecuteNetshCommand("advfirewall set privateprofile firewallpolicy blockinbound,blockoutbound");
        }

        public static void Allow_Inbound_Outbound()
        {
            ExecuteNetshCommand("advfirewall set publicprofile firewallpolicy blockinbound,allowoutbound");
            ExecuteNetshCommand("advfirewall set privateprofile firewallpolicy blockinbound,allowoutbound");

            ExecuteNetshCommand(deleteAllowApp);

            // The rule is disabled before the delete is tried, so the kill switch rule stops
            // applying even if the delete does not run.
            ExecuteNetshCommand(allowCommand_public_KillSwitch);
            ExecuteNetshCommand(deleteCommand_public_KillSwitch);

            ExecuteNetshCommand(allowCommand_private_KillSwitch);
            ExecuteNetshCommand(deleteCommand_private_KillSwitch);
        }

        /// <summary>
        /// Yields up to two existing executables. For example, a process at C:\app\service\svc.exe
        /// adds that file and, if present, C:\app\dradeTra.exe. An empty result means blocking adds
        /// no allow rules.
        /// </summary>
        private static string[] ResolveAppExePaths()
        {
            var candidates = new List<string>();
            try
            {
                string exePath = null;
                try
                {
                    var mainModule = Process.GetCurrentProcess().MainModule;
                    if (mainModule != null && !string.IsNullOrEmpty(mainModule.FileName))
                        exePath = mainModule.FileName;
                }
                catch { }

                string serviceDir = null;
                if (!string.IsNullOrEmpty(exePath))
                    serviceDir = Path.GetDirectoryName(exePath);
                // Falls back to AppContext.BaseDirectory when the main module path cannot be read.
                if (string.IsNullOrEmpty(serviceDir))
                {
                    try { serviceDir = AppContext.BaseDirectory; } catch { }
                }

                if (!string.IsNullOrEmpty(exePath)) TryAdd(candidates, exePath);

                if (!string.IsNullOrEmpty(serviceDir))
                {
                    // Trimming the trailing separator makes GetDirectoryName return the real
                    // parent; without it, a base directory ending in a separator would yield the
                    // same folder.
                    var parent = Path.GetDirectoryName(serviceDir.TrimEnd(Path.DirectorySeparatorChar));
                    if (!string.IsNullOrEmpty(parent))
                        TryAdd(candidates, Path.Combine(parent, "dradeTra.exe"));
                }
            }
            catch { }

            return candidates.ToArray();
        }

        /// <summary>
        /// Normalises to a full path, keeps it only if the file exists, and skips duplicates
        /// compared case-insensitively.
        /// </summary>
        private static void TryAdd(List<string> list, string rawPath)
        {
            try
            {
                string full = Path.GetFullPath(rawPath);
                if (File.Exists(full) && !list.Contains(full, StringComparer.OrdinalIgnoreCase))
                    list.Add(full);
            }
            catch { }
        }

        /// <summary>
        /// The exit code is never read and exceptions are dropped, so callers cannot tell whether a
        /// policy or rule change took effect.
        /// </summary>
        private static void ExecuteNetshCommand(string command)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = "netsh",
                    Arguments = command,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (var process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();
                    process.WaitForExit();
                }
            }
            catch { }
        }
    }
}
