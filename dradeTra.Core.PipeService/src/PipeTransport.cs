/*
 * Sends and receives whole text messages over a connected pipe stream by prefixing each UTF-8 body
 * with its byte count. Reads take no lock, and RpcClient and RpcServer each read a given transport
 * from one loop only. Writes go through a one-permit semaphore so that concurrent senders never
 * interleave one message's prefix with another's body.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace dradeTra.Core.PipeService
{
    // Framed message transport over a PipeStream.
    //
    // Frame format on the wire:
    //   [4 bytes little-endian int32 LENGTH][LENGTH bytes UTF-8 JSON]
    //
    // Why: named pipes in byte mode do not preserve message boundaries, so a
    // single Read() may return zero or many bytes of a frame. The 4-byte prefix
    // gives deterministic frame sizing without scanning for a separator.
    public sealed class PipeTransport : IDisposable
    {
        // Max frame size 16MB prevents a huge allocation requested by a hostile peer
        // (the open pipe DACL means non-app processes can write frames).
        private const int LengthPrefixSize = 4;
        /// <summary>
        /// 16 * 1024 * 1024 = 16,777,216 bytes; a prefix above this, or of zero or less, is
        /// rejected before any body buffer is allocated.
        /// </summary>
        private const int MaxFrameBytes = 16 * 1024 * 1024;

        private readonly System.IO.Pipes.PipeStream _stream;
        /// <summary>
        /// When true, Dispose also disposes the stream; PipeClient and PipeServer both pass true.
        /// </summary>
        private readonly bool _ownsStream;
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        private int _disposed;

        public PipeTransport(System.IO.Pipes.PipeStream stream, bool ownsStream = true)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _ownsStream = ownsStream;
        }

        public bool IsConnected => _stream.IsConnected;

        public async Task<string> ReadMessageAsync(CancellationToken ct)
        {
            var lengthBytes = new byte[LengthPrefixSize];
            if (!await ReadExactAsync(lengthBytes, 0, LengthPrefixSize, ct).ConfigureAwait(false))
                return null;

            // BitConverter uses host byte order, the same order WriteMessageAsync writes with
            // BitConverter.GetBytes; on a little-endian host the bytes 05 00 00 00 decode to 5.
            int length = BitConverter.ToInt32(lengthBytes, 0);
            if (length <= 0 || length > MaxFrameBytes)
                throw new System.IO.IOException($"PipeTransport: invalid frame length {length}");

            var bodyBuffer = new byte[length];
            // Null also comes back when the peer closes after sending a prefix but before the
            // whole body has arrived.
            if (!await ReadExactAsync(bodyBuffer, 0, length, ct).ConfigureAwait(false))
                return null;

            return Encoding.UTF8.GetString(bodyBuffer);
        }

        public async Task WriteMessageAsync(string message, CancellationToken ct)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            var body = Encoding.UTF8.GetBytes(message);
            // The prefix counts UTF-8 bytes, not characters: "é" encodes to 2 bytes, so its prefix
            // is 2.
            var lengthBytes = BitConverter.GetBytes(body.Length);

            // Encoding happens before the lock is taken, so the lock is held only for the two
            // writes and the flush.
            await _writeLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                await _stream.WriteAsync(lengthBytes, 0, lengthBytes.Length, ct).ConfigureAwait(false);
                await _stream.WriteAsync(body, 0, body.Length, ct).ConfigureAwait(false);
                await _stream.FlushAsync(ct).ConfigureAwait(false);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        // Reads exactly `count` bytes. Returns false if the stream closes partway.
        private async Task<bool> ReadExactAsync(byte[] buffer, int offset, int count, CancellationToken ct)
        {
            int read = 0;
            while (read < count)
            {
                int n;
                try
                {
                    // Cancellation is not caught here, so OperationCanceledException reaches the
                    // caller; only disposal and I/O errors become false.
                    n = await _stream.ReadAsync(buffer, offset + read, count - read, ct).ConfigureAwait(false);
                }
                catch (ObjectDisposedException)
                {
                    return false;
                }
                catch (System.IO.IOException)
                {
                    return false;
                }

                // A zero-byte read means the peer closed the pipe.
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            try { _writeLock.Dispose(); } catch { }
            if (_ownsStream)
            {
                try { _stream.Dispose(); } catch { }
            }
        }
    }
}
