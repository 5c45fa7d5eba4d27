/*
 * Drives an in-process RpcServer and RpcClient over a named pipe, and a bare PipeTransport on raw
 * pipe streams. xUnit builds a new instance for each test, so each test gets its own server on a
 * fresh pipe name. That server has a Ping handler and a throwing handler registered before Start,
 * and Dispose closes the client before the server. The tests cover request and reply matching,
 * errors sent back as exceptions, pushed events, loss of connection and the frame-length check.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using dradeTra.Core.PipeService;
using dradeTra.SharedKernel;
using dradeTra.SharedKernel.Dto;
using Xunit;

namespace dradeTra.Tests
{
    public class PipeServiceTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance keeps pipe names apart, so tests running in parallel never reach
        /// each other's server.
        /// </summary>
        private readonly string _pipe = "dradeTraTest" + Guid.NewGuid().ToString("N");
        private readonly RpcServer _server;
        private readonly RpcClient _client;

        public PipeServiceTests()
        {
            _server = new RpcServer(_pipe);
            // Replying with req.Id ties the reply to its request; the true in the payload is what
            // the first test checks.
            _server.Register(PipeMethods.Ping, (req, ct) => Task.FromResult(PipeMessage.Success(req.Id, new BoolPayload { Value = true })));
            // The lambda throws rather than returning a faulted task; the second test shows the
            // thrown message reaches the caller unchanged.
            _server.Register("test.throw", (req, ct) => throw new InvalidOperationException("handler broke"));
            _server.Start();
            _client = new RpcClient(_pipe, TimeSpan.FromSeconds(10));
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
        }

        [Fact]
        public async Task Request_gets_its_reply()
        {
            var reply = await _client.CallAsync<BoolPayload>(PipeMethods.Ping);
            Assert.True(reply.Value);
        }

        [Fact]
        public async Task Unknown_method_and_throwing_handler_come_back_as_errors()
        {
            var unknown = await Assert.ThrowsAsync<InvalidOperationException>(() => _client.CallAsync("no.such"));
            Assert.Equal("unknown method 'no.such'", unknown.Message);
            var thrown = await Assert.ThrowsAsync<InvalidOperationException>(() => _client.CallAsync("test.throw"));
            Assert.Equal("handler broke", thrown.Message);
        }

        [Fact]
        public async Task Pushed_event_reaches_OnEvent_and_server_going_raises_OnConnectionLost()
        {
            var evt = new TaskCompletionSource<PipeMessage>();
            var lost = new TaskCompletionSource<bool>();
            _client.OnEvent += (method, msg) => evt.TrySetResult(msg);
            _client.OnConnectionLost += () => lost.TrySetResult(true);
            // A completed call first makes sure the client is connected before the server pushes,
            // so the event has a connection to arrive on.
            await _client.CallAsync(PipeMethods.Ping);

            await _server.PushEventAsync(PipeMethods.Events.Connected, new VpnEventPayload { PublicIp = "10.1.2.3" });
            var got = await WithTimeout(evt.Task);
            Assert.Equal(PipeMethods.Events.Connected, got.Method);
            Assert.Equal("10.1.2.3", got.GetPayload<VpnEventPayload>().PublicIp);

            // Disposing the server ends the pipe from its side, which the client reports through
            // OnConnectionLost.
            _server.Dispose();
            Assert.True(await WithTimeout(lost.Task));
        }

        [Fact]
        public async Task Frame_with_bad_length_prefix_is_refused()
        {
            using (var server = new NamedPipeServerStream(_pipe + "raw", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            using (var client = new NamedPipeClientStream(".", _pipe + "raw", PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                // The wait is started before Connect so the server side is listening when the
                // synchronous Connect, with its 5000 ms limit, runs.
                var accept = server.WaitForConnectionAsync();
                client.Connect(5000);
                await accept;
                // Four bytes holding -5 are sent where a frame's length belongs, with no body
                // after them.
                client.Write(BitConverter.GetBytes(-5), 0, 4);
                client.Flush();
                // ownsStream false leaves closing the streams to the using blocks.
                var transport = new PipeTransport(server, ownsStream: false);
                var ex = await Assert.ThrowsAsync<IOException>(() => transport.ReadMessageAsync(CancellationToken.None));
                Assert.Contains("invalid frame length -5", ex.Message);
            }
        }

        internal static async Task<T> WithTimeout<T>(Task<T> task, int ms = 10000)
        {
            // WhenAny hands back the delay task when ms runs out first; the awaited task is left
            // running, and the second await rethrows its exception if it failed.
            if (await Task.WhenAny(task, Task.Delay(ms)) != task) throw new TimeoutException();
            return await task;
        }
    }
}
