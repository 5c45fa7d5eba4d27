/*
 * Gives the app a request/response channel to the service. The first call connects, starts a
 * background read loop and sends each request as JSON tagged with an id. The read loop completes
 * the waiting call whose id matches an incoming response and raises OnEvent for events. When the
 * connection ends, all waiting calls fail and OnConnectionLost fires; the next call reconnects
 * through the lock-guarded ConnectAsync.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using dradeTra.SharedKernel;
using Newtonsoft.Json;

namespace dradeTra.Core.PipeService
{
    // App-side RPC client. Lazy-connects to the service, correlates replies by id,
    // and exposes a typed CallAsync<TReply> on top of the raw JSON envelope.
    public sealed class RpcClient : IDisposable
    {
        private readonly PipeClient _pipeClient;
        private readonly TimeSpan _defaultTimeout;

        /// <summary>
        /// One-permit lock so that concurrent callers never open two transports, or tear one down
        /// while another is connecting.
        /// </summary>
        private readonly SemaphoreSlim _connectLock = new SemaphoreSlim(1, 1);
        private PipeTransport _transport;
        private CancellationTokenSource _readLoopCts;
        private Task _readLoopTask;
        /// <summary>
        /// Calls awaiting a reply, keyed by request id; an entry is removed by exactly one of the
        /// reply, the timeout, a failed write or FailAllPending.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<PipeMessage>> _pending
            = new ConcurrentDictionary<string, TaskCompletionSource<PipeMessage>>();
        private int _disposed;

        public event Action<string, PipeMessage> OnEvent;
        public event Action OnConnectionLost;

        public RpcClient(string pipeName, TimeSpan? defaultTimeout = null)
        {
            _pipeClient = new PipeClient(pipeName);
            _defaultTimeout = defaultTimeout ?? TimeSpan.FromSeconds(15);
        }

        public bool IsConnected => _transport != null && _transport.IsConnected;

        public async Task<bool> ConnectAsync(int connectTimeoutMs = 1500, CancellationToken ct = default)
        {
            await _connectLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                if (IsConnected)
                    return true;

                // Clears a dead transport and its read loop, waiting up to a second for the loop
                // to finish, before a new connection is made.
                await TearDownNoLockAsync().ConfigureAwait(false);

                try
                {
                    _transport = await _pipeClient.ConnectAsync(connectTimeoutMs, ct).ConfigureAwait(false);
                }
                catch
                {
                    // Any connect failure, including a timeout or cancellation, is reported as
                    // false rather than thrown; CallAsync turns false into
                    // InvalidOperationException.
                    return false;
                }

                _readLoopCts = new CancellationTokenSource();
                // The loop keeps the transport and token it was given as arguments rather than
                // re-reading the fields on each pass.
                _readLoopTask = Task.Run(() => ReadLoopAsync(_transport, _readLoopCts.Token));
                return true;
            }
            finally
            {
                _connectLock.Release();
            }
        }

        // Sends a request and awaits the matching reply, throwing if not Ok.
        public async Task<PipeMessage> CallAsync(
            string method,
            object payload = null,
            TimeSpan? timeout = null,
            CancellationToken ct = default)
        {
            if (!IsConnected)
            {
                var ok = await ConnectAsync(connectTimeoutMs: 1500, ct).ConfigureAwait(false);
                if (!ok)
                    throw new InvalidOperationException("dradeTra service is not reachable");
            }

            var req = PipeMessage.Request(method, payload);
            var tcs = new TaskCompletionSource<PipeMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registered before the write so that a reply arriving immediately still finds its
            // waiter.
            _pending[req.Id] = tcs;

            try
            {
                var json = JsonConvert.SerializeObject(req);
                await _transport.WriteMessageAsync(json, ct).ConfigureAwait(false);
            }
            catch
            {
                // After a failed write no reply can come, so the entry is dropped before
                // rethrowing.
                _pending.TryRemove(req.Id, out _);
                throw;
            }

            using (var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                timeoutCts.CancelAfter(timeout ?? _defaultTimeout);
                using (var reg = timeoutCts.Token.Register(() =>
                {
                    // The reply and this callback race for the entry; whichever removes it first
                    // decides the outcome, and the other does nothing.
                    if (!_pending.TryRemove(req.Id, out var p))
                        return;
                    // Caller cancellation yields a cancelled task, while firing from CancelAfter
                    // yields TimeoutException; with the default of 15 s, a silent service fails
                    // the call after 15 s.
                    if (ct.IsCancellationRequested)
                        p.TrySetCanceled(ct);
                    else
                        p.TrySetException(new TimeoutException($"RPC '{method}' timed out"));
                }))
                {
                    var reply = await tcs.Task.ConfigureAwait(false);
                    // A reply whose Ok is null counts as a failure, the same as Ok false.
                    if (!reply.Ok.GetValueOrDefault())
                        throw new InvalidOperationException(reply.Error ?? "service returned error");
                    return reply;
                }
            }
        }

        // Typed convenience: await & return Payload cast to T.
        public async Task<T> CallAsync<T>(
            string method,
            object payload = null,
            TimeSpan? timeout = null,
            CancellationToken ct = default)
        {
            var reply = await CallAsync(method, payload, timeout, ct).ConfigureAwait(false);
            return reply.GetPayload<T>();
        }

        private async Task ReadLoopAsync(PipeTransport transport, CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested && transport.IsConnected)
                {
                    string raw;
                    try
                    {
                        raw = await transport.ReadMessageAsync(ct).ConfigureAwait(false);
                    }
                    catch
                    {
                        // A read that throws, for example on cancellation at teardown, ends the
                        // loop; the finally block still fails the pending calls.
                        return;
                    }

                    if (raw == null)
                        break;

                    PipeMessage msg;
                    try
                    {
                        msg = JsonConvert.DeserializeObject<PipeMessage>(raw);
                    }
                    catch
                    {
                        continue;
                    }

                    if (msg == null)
                        continue;

                    if (msg.Kind == PipeMessage.KindResponse)
                    {
                        // A response with no id, or whose id has already timed out, is dropped.
                        if (!string.IsNullOrEmpty(msg.Id) && _pending.TryRemove(msg.Id, out var tcs))
                            tcs.TrySetResult(msg);
                        continue;
                    }

                    if (msg.Kind == PipeMessage.KindEvent)
                    {
                        // Exceptions from event subscribers are swallowed so that one subscriber
                        // cannot stop the read loop.
                        try { OnEvent?.Invoke(msg.Method, msg); } catch { }
                    }
                }
            }
            finally
            {
                // Runs on every exit path, so no call keeps waiting past the end of this
                // connection for a reply that cannot come.
                FailAllPending(new InvalidOperationException("connection closed"));
                try { OnConnectionLost?.Invoke(); } catch { }
            }
        }

        private void FailAllPending(Exception ex)
        {
            foreach (var kv in _pending)
            {
                if (_pending.TryRemove(kv.Key, out var tcs))
                    tcs.TrySetException(ex);
            }
        }

        private async Task TearDownNoLockAsync()
        {
            if (_readLoopCts != null)
            {
                try { _readLoopCts.Cancel(); } catch { }
            }
            if (_readLoopTask != null)
            {
                // Waits at most 1000 ms for the loop to finish; the transport is disposed
                // afterwards either way.
                try { await Task.WhenAny(_readLoopTask, Task.Delay(1000)).ConfigureAwait(false); } catch { }
            }

            try { _transport?.Dispose(); } catch { }
            try { _readLoopCts?.Dispose(); } catch { }
            _transport = null;
            _readLoopTask = null;
            _readLoopCts = null;
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;
            try { TearDownNoLockAsync().GetAwaiter().GetResult(); } catch { }
            try { _connectLock.Dispose(); } catch { }
        }
    }
}
