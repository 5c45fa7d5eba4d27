/*
 * Runs the service end of the named pipe on one background loop that repeatedly builds a pipe
 * instance, waits for a client and passes the connected stream on as a transport. The accept wait
 * and every handler share one shutdown token, so cancelling it in Dispose both breaks the pending
 * wait and is visible to all running handlers. Each transport is disposed by the server once its
 * handler finishes, whether the handler returned or threw, so handlers never close the pipe
 * themselves.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace dradeTra.Core.PipeService
{
    // Accepts named-pipe clients and hands each one a PipeTransport via a
    // user-supplied handler. The handler runs without being awaited, so the
    // accept loop immediately creates a fresh server-stream for the next client.
    //
    // Lifecycle:
    //   Start() spawns the accept loop. Dispose() cancels it and waits briefly
    //   for it to finish.
    //
    // Security (Windows only; elsewhere the stream is made without an access rule):
    //   The pipe DACL grants authenticated users read/write data, attribute and
    //   extended attribute access and ReadPermissions, so a client running under
    //   a different account than the server can connect. Only LocalSystem, the
    //   service's account, may create further instances of the pipe.
    public sealed class PipeServer : IDisposable
    {
        private readonly string _pipeName;
        private readonly Func<PipeTransport, CancellationToken, Task> _handler;
        /// <summary>
        /// Source of the token handed to the accept loop, the connection wait and every handler;
        /// only Dispose cancels it, and only once.
        /// </summary>
        private readonly CancellationTokenSource _shutdown = new CancellationTokenSource();
        private Task _acceptLoopTask;
        /// <summary>
        /// Stays 0 until Dispose runs, then becomes 1; the atomic swap makes a second Dispose
        /// return at once.
        /// </summary>
        private int _disposed;

        public PipeServer(
            string pipeName,
            Func<PipeTransport, CancellationToken, Task> onConnectionAsync)
        {
            _pipeName = pipeName ?? throw new ArgumentNullException(nameof(pipeName));
            _handler = onConnectionAsync ?? throw new ArgumentNullException(nameof(onConnectionAsync));
        }

        public void Start()
        {
            // A second Start call returns without spawning another loop.
            if (_acceptLoopTask != null)
                return;

            // The loop body catches its own exceptions so none go unobserved.
            _acceptLoopTask = Task.Run(async () =>
            {
                try
                {
                    Diag.Log("AcceptLoop", "task body entered (pre-loop)");
                    await AcceptLoopAsync(_shutdown.Token).ConfigureAwait(false);
                }
                catch (Exception ex) { Diag.Log("AcceptLoop.body", ex); }
            });
        }

        private async Task AcceptLoopAsync(CancellationToken ct)
        {
            Diag.Log("AcceptLoop", "loop entered");
            while (!ct.IsCancellationRequested)
            {
                NamedPipeServerStream server = null;
                try
                {
                    Diag.Log("AcceptLoop", "creating server stream");
                    server = CreateServerStream();
                    Diag.Log("AcceptLoop", "waiting for connection");

                    // If the token fires during this wait, the stream is disposed and the wait
                    // surfaces as OperationCanceledException, which ends the loop below.
                    await WaitForConnectionAsyncCompat(server, ct).ConfigureAwait(false);
                    Diag.Log("AcceptLoop", "connection accepted");
                }
                catch (OperationCanceledException)
                {
                    Diag.Log("AcceptLoop", "cancelled");
                    server?.Dispose();
                    break;
                }
                catch (Exception ex)
                {
                    Diag.Log("AcceptLoop", ex);
                    server?.Dispose();
                    // Any other failure, such as a pipe instance that cannot be created, waits 500
                    // ms before retrying so a persistent error does not spin the loop; a shutdown
                    // during that wait ends it.
                    try { await Task.Delay(500, ct).ConfigureAwait(false); }
                    catch (OperationCanceledException) { break; }
                    continue;
                }

                var transport = new PipeTransport(server, ownsStream: true);
                // The handler is not awaited, so the loop goes straight on to accept the next client.
                _ = HandleConnectionAsync(transport, ct);
                // The stream now belongs to the transport, which HandleConnectionAsync disposes.
                server = null;
            }
        }

        // Adapter wrapping BeginWaitForConnection/EndWaitForConnection as a Task.
        // ct cancellation calls Dispose() on the server stream which squelches
        // the pending EndWaitForConnection (raises ObjectDisposedException).
        private static Task WaitForConnectionAsyncCompat(NamedPipeServerStream server, CancellationToken ct)
        {
            // RunContinuationsAsynchronously keeps the awaiting accept loop from running inline on
            // the I/O callback thread.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var reg = ct.Register(() =>
            {
                // Disposing the stream is how this code aborts a pending BeginWaitForConnection;
                // errors from the disposal are ignored.
                try { server.Dispose(); } catch { }
            });

            try
            {
                server.BeginWaitForConnection(ar =>
                {
                    try
                    {
                        // When the token has fired, the disposed stream makes this throw
                        // ObjectDisposedException, which is reported as cancellation rather than
                        // an error; the finally then releases the registration so a later
                        // cancellation no longer disposes a stream that has already connected.
                        server.EndWaitForConnection(ar);
                        tcs.TrySetResult(true);
                    }
                    catch (ObjectDisposedException) { tcs.TrySetCanceled(ct); }
                    catch (OperationCanceledException) { tcs.TrySetCanceled(ct); }
                    catch (Exception ex) { tcs.TrySetException(ex); }
                    finally { try { reg.Dispose(); } catch { } }
                }, null);
            }
            catch (Exception ex)
            {
                // BeginWaitForConnection threw synchronously, so the callback will never run; the
                // registration is released and the task faulted here instead.
                try { reg.Dispose(); } catch { }
                tcs.TrySetException(ex);
            }

            return tcs.Task;
        }

        private async Task HandleConnectionAsync(PipeTransport transport, CancellationToken ct)
        {
            try
            {
                await _handler(transport, ct).ConfigureAwait(false);
            }
            catch (Exception ex) { Diag.Log("HandleConnection", ex); }
            finally
            {
                // Runs whether the handler returned or threw, closing the pipe instance for that
                // client.
                transport.Dispose();
            }
        }

        /// <summary>
        /// Builds a fresh pipe instance for each client; MaxAllowedServerInstances lets a new
        /// instance wait while earlier clients are still being served on theirs.
        /// </summary>
        private NamedPipeServerStream CreateServerStream()
        {
            // PipeOptions.Asynchronous is needed for BeginWaitForConnection and
            // the async reads/writes done by PipeTransport.
            var authenticatedUsersSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
            var security = new PipeSecurity();
            // SetAccessRule replaces any rule already held for Authenticated Users; AddAccessRule
            // then adds the LocalSystem rule alongside it.
            security.SetAccessRule(new PipeAccessRule(
                authenticatedUsersSid,
                PipeAccessRights.ReadWrite | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions,
                AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));

            // 64KB buffers on both sides keep the per-frame overhead low.
            return new NamedPipeServerStream(
                _pipeName,
                PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous,
                inBufferSize: 65536,
                outBufferSize: 65536,
                pipeSecurity: Environment.OSVersion.Platform == PlatformID.Win32NT ? security : null);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            try { _shutdown.Cancel(); } catch { }
            // Waits at most 2000 ms for the loop to exit; handlers the loop started are not
            // awaited and may still be running when Dispose returns.
            try { _acceptLoopTask?.Wait(2000); } catch { }
            try { _shutdown.Dispose(); } catch { }
        }
    }
}
