/*
 * Turns each accepted pipe connection into a request loop: frames are parsed as PipeMessage and
 * looked up by method name in the handler table. Each handler runs without being awaited, and its
 * reply is written back on the same transport. A request for a method not yet registered gets a
 * failure reply. The last client to connect is remembered so PushEventAsync can send it events,
 * and that reference is cleared when its connection ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using dradeTra.SharedKernel;
using Newtonsoft.Json;

namespace dradeTra.Core.PipeService
{
    // Async handler invoked for each incoming request. Receives the deserialized
    // PipeMessage and a CancellationToken tied to the pipe lifetime. Returns the
    // PipeMessage to send back as response
    public delegate Task<PipeMessage> RpcHandler(PipeMessage request, CancellationToken ct);

    // Service-side RPC server. Wraps PipeServer, demuxes by method name, and
    // pushes server events to the most recently connected client.
    public sealed class RpcServer : IDisposable
    {
        private readonly PipeServer _pipeServer;
        /// <summary>
        /// Method names match case-insensitively, so "Ping" and "ping" reach the same handler.
        /// </summary>
        private readonly Dictionary<string, RpcHandler> _handlers = new Dictionary<string, RpcHandler>(StringComparer.OrdinalIgnoreCase);
        private PipeTransport _activeTransport;

        public RpcServer(string pipeName)
        {
            _pipeServer = new PipeServer(pipeName, OnConnectionAsync);
        }

        public void Register(string method, RpcHandler handler)
        {
            if (string.IsNullOrEmpty(method))
                throw new ArgumentNullException(nameof(method));
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            // Registering a name again replaces the earlier handler.
            _handlers[method] = handler;
        }

        public void Start() => _pipeServer.Start();

        public Task PushEventAsync(string method, object payload = null)
        {
            // Read once into a local so that a disconnect clearing the field cannot swap the
            // transport between the check and the write.
            var t = _activeTransport;
            if (t == null || !t.IsConnected)
                return Task.CompletedTask;

            var evt = PipeMessage.Event(method, payload);
            return SafeWriteAsync(t, evt);
        }

        private async Task OnConnectionAsync(PipeTransport transport, CancellationToken ct)
        {
            // A new connection takes over event delivery from any earlier one, which still gets
            // replies but no more events.
            _activeTransport = transport;
            Diag.Log("RpcServer.OnConnection", "client connected");
            try
            {
                while (!ct.IsCancellationRequested && transport.IsConnected)
                {
                    string raw;
                    try
                    {
                        raw = await transport.ReadMessageAsync(ct).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return; // shutdown
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("RpcServer.Read", ex);
                        return; // connection broke; PipeServer keeps accepting new clients
                    }

                    if (raw == null)
                    {
                        Diag.Log("RpcServer.Read", "peer closed (raw == null)");
                        return;
                    }

                    PipeMessage msg;
                    try
                    {
                        msg = JsonConvert.DeserializeObject<PipeMessage>(raw);
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("RpcServer.Deserialize", $"frame='{raw}' ex={ex.Message}");
                        continue;
                    }

                    // Responses and events sent by the client are logged and dropped; only
                    // requests are dispatched.
                    if (msg == null || msg.Kind != PipeMessage.KindRequest)
                    {
                        Diag.Log("RpcServer.Dispatch", $"ignoring non-request: kind='{msg?.Kind}'");
                        continue;
                    }

                    // Dispatch per-request without awaiting so a slow handler
                    // does not stall the entire pipe loop.
                    // The response writer is serialized internally by PipeTransport.
                    _ = DispatchAsync(transport, msg, ct);
                }
            }
            finally
            {
                Diag.Log("RpcServer.OnConnection", "client disconnected");
                // Cleared only if no newer connection has taken the field, so an old client's
                // disconnect does not stop events to the current one.
                if (ReferenceEquals(_activeTransport, transport))
                    _activeTransport = null;
            }
        }

        private async Task DispatchAsync(PipeTransport transport, PipeMessage req, CancellationToken ct)
        {
            PipeMessage reply;
            // A null method is looked up as the empty string, which Register never accepts, so it
            // always gets the unknown-method failure.
            if (!_handlers.TryGetValue(req.Method ?? string.Empty, out var handler))
            {
                reply = PipeMessage.Fail(req.Id, $"unknown method '{req.Method}'");
            }
            else
            {
                try
                {
                    // A handler that returns null still produces a success reply for the request's
                    // id.
                    reply = await handler(req, ct).ConfigureAwait(false)
                            ?? PipeMessage.Success(req.Id, null);
                }
                catch (Exception ex)
                {
                    // A handler exception becomes a failure reply carrying the exception message
                    // instead of ending the connection.
                    reply = PipeMessage.Fail(req.Id, ex.Message);
                }
            }

            await SafeWriteAsync(transport, reply).ConfigureAwait(false);
        }

        private static async Task SafeWriteAsync(PipeTransport transport, PipeMessage msg)
        {
            try
            {
                string json = JsonConvert.SerializeObject(msg);
                // Writes ignore the shutdown token, and any failure is swallowed, since a client
                // that has gone has nowhere to receive an error.
                await transport.WriteMessageAsync(json, CancellationToken.None).ConfigureAwait(false);
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            // Stops accepting connections; handlers already running keep their transports until
            // they finish or see the cancelled token.
            try { _pipeServer.Dispose(); } catch { }
        }
    }
}
