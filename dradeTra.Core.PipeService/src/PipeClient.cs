/*
 * Opens the client end of a named pipe, on the local machine or on a named server, and wraps the
 * connected stream in a PipeTransport that owns it; RpcClient uses this for every connection
 * attempt.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace dradeTra.Core.PipeService
{
    // Connects to a PipeServer and returns a PipeTransport for framed RPC traffic.
    //
    // Sits on top of the same framing protocol as PipeServer/PipeTransport.
    public sealed class PipeClient
    {
        private readonly string _serverName;
        private readonly string _pipeName;

        public PipeClient(string pipeName)
            : this(".", pipeName)
        {
        }

        public PipeClient(string serverName, string pipeName)
        {
            // A null server name falls back to ".", the local machine.
            _serverName = serverName ?? ".";
            _pipeName = pipeName ?? throw new ArgumentNullException(nameof(pipeName));
        }

        public async Task<PipeTransport> ConnectAsync(int connectTimeoutMs, CancellationToken ct)
        {
            var stream = new NamedPipeClientStream(
                _serverName,
                _pipeName,
                PipeDirection.InOut,
                PipeOptions.Asynchronous);

            try
            {
                await stream.ConnectAsync(connectTimeoutMs, ct).ConfigureAwait(false);
            }
            catch
            {
                // Disposed here because no transport owns the stream yet; on success, ownership
                // passes to the returned transport.
                stream.Dispose();
                throw;
            }

            return new PipeTransport(stream, ownsStream: true);
        }
    }
}
