/*
 * Gathers the diagnostic calls made by the accept loop, connection handling and RPC dispatch into
 * one static class, each call tagged with a short string naming the step that made it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace dradeTra.Core.PipeService
{
    // Diagnostic logger for the pipe server.
    //
    // The log file would sit next to the executable. Logging is currently
    // disabled, so both Log overloads are no-ops.
    internal static class Diag
    {
        private const bool disabled = true;

        private static readonly object _gate = new object();
        private static readonly string _path = Path.Combine(
            Path.GetDirectoryName(
                Process.GetCurrentProcess().MainModule.FileName),
            "dradetra_pipe_server.log");

        public static void Log(string where, Exception ex)
        {
        }

        public static void Log(string where, string msg)
        {
        }
    }
}
