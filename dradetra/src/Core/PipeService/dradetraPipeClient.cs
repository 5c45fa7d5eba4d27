/*
 * Wraps an RpcClient on a named pipe for the app's VPN calls and turns the service's pushed events
 * into events carrying one string. Synchronous members block on the RPC and report failure through
 * isError, and Task members return false instead of throwing. OpenVpn_Constructor must run before
 * OpenVpn_Configuration, because it stores the account, smart-card flag and retry count that the
 * configure payload carries. Events are chained on one task so handlers run one at a time in
 * arrival order, and none runs once the client is disposed.
 */
using dradetra.Core.OpenVPN.Enums;
using dradetra.Util;
using dradetra.Util.ExtensionMethods;
using dradeTra.Core.PipeService;
using dradeTra.SharedKernel;
using dradeTra.SharedKernel.Dto;
using System;
using System.Threading.Tasks;

namespace dradetra.Core.PipeService
{
    /// <summary>
    /// The app's side of the pipe to the dordaVel service: each member is one RPC of PipeMethods,
    /// and the service's vpn.* events come back as the On* events.
    /// </summary>
    public sealed class dradetraPipeClient : IDisposable
    {
        private readonly RpcClient _rpc = new RpcClient("dradeTraPipe");
        private string _email, _password;
        /// <summary>
        /// Sent to the service as MaxRetries.
        /// </summary>
        private int _numCycleOfReconnecting;
        private bool _enableSmartCard, _disposed;
        /// <summary>
        /// Tail of the handler chain; each Raise appends to it under lock (_rpc).
        /// </summary>
        private Task _raised = Task.CompletedTask;

        public event Action<string> OnConnecting, OnConnected, OnReconnecting, OnDisconnected, OnEndCycle, OnCorrupted, OnServiceClosed;

        public dradetraPipeClient()
        {
            _rpc.OnEvent += RaiseEvent;
            // A lost pipe is reported as OnServiceClosed with an empty string.
            _rpc.OnConnectionLost += () => Raise(OnServiceClosed, string.Empty);
        }

        /// <summary>
        /// Keeps the account and options for the configure call; isError when the service does not
        /// answer.
        /// </summary>
        public void OpenVpn_Constructor(string email, string password, string numCycleOfReconnecting, string enableSmartCard, out bool isError)
        {
            _email = email;
            _password = password;
            // A value that is not a number leaves 0, e.g. "abc" gives no retries.
            int.TryParse(numCycleOfReconnecting, out _numCycleOfReconnecting);
            _enableSmartCard = enableSmartCard.ParseToBoolean();
            // A null or false Ping reply counts as an error, as does a failed call.
            var ping = Call<BoolPayload>(PipeMethods.Ping, null, out isError);
            isError = isError || ping == null || !ping.Value;
        }

        public void OpenVpn_Configuration(string openvpnPath, string ovpnPath, out bool isError)
        {
            Call<object>(PipeMethods.OpenVpnConfigure, new OpenVpnConfigurePayload
            {
                OpenVpnPath = openvpnPath,
                OvpnPath = ovpnPath,
                Username = _email,
                Password = _password,
                EnableSmartCard = _enableSmartCard,
                MaxRetries = _numCycleOfReconnecting
            }, out isError);
        }

        /// <summary>
        /// True when the TAP adapter exists, after creating it if needed.
        /// </summary>
        public async Task<bool> OpenVpn_Start()
        {
            try
            {
                // The service checks for the TAP adapter and creates it with tapctl when missing.
                var result = await _rpc.CallAsync<TapEnsureResult>(PipeMethods.TapEnsure, new TapEnsurePayload { TapCtlPath = SettingApp.TapCtl_Path }).ConfigureAwait(false);
                // Any failure, including a null reply, gives false rather than an exception.
                return result != null && result.Exists;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Each returns true once the call completes without error; connection progress arrives
        /// later through the events.
        /// </summary>
        public Task<bool> OpenVpn_Connect() => CallAsync(PipeMethods.OpenVpnConnect);
        public Task<bool> OpenVpn_Disconnect() => CallAsync(PipeMethods.OpenVpnDisconnect);
        public Task<bool> OpenVpn_Reconnect() => CallAsync(PipeMethods.OpenVpnReconnect);

        public ConnectionStates OpenVpn_GetConnectionState(out bool isError)
        {
            var state = Call<StatePayload>(PipeMethods.OpenVpnGetState, null, out isError);
            // A failed call or empty reply shows as Disconnected, since Idle maps there; only
            // isError tells the two apart.
            return (state?.State ?? VpnState.Idle).ToConnectionState();
        }

        /// <summary>
        /// Asks the service to clear the fault that the app shows as Corrupted.
        /// </summary>
        public void OpenVpn_RemoveRefuseRun(out bool isError) => Call<object>(PipeMethods.OpenVpnClearFault, null, out isError);

        /// <summary>
        /// The text is turned into a bool by ParseToBoolean before sending.
        /// </summary>
        public void OpenVPN_EnableKillSwitch_Send(string text, out bool isError) =>
            Call<object>(PipeMethods.KillSwitchSet, new KillSwitchPayload { Enabled = text.ParseToBoolean() }, out isError);

        public void OpenVpn_Write_ovpn(string path, string contents, out bool isError) =>
            Call<object>(PipeMethods.OpenVpnWriteOvpn, new OpenVpnWriteOvpnPayload { Path = path, Contents = contents }, out isError);

        /// <summary>
        /// Ends the tunnel for a leaving view model: from here on no event reaches a handler.
        /// </summary>
        public void OpenVpn_Dispose(out bool isError)
        {
            // Set before the disconnect call, so the Disconnected event it causes is skipped by
            // Raise.
            _disposed = true;
            Call<object>(PipeMethods.OpenVpnDisconnect, null, out isError);
        }

        /// <summary>
        /// Connects the pipe again; true when the service is reached.
        /// </summary>
        public bool ResetInitClientService()
        {
            // Blocks on the async connect; any exception becomes false.
            try { return _rpc.ConnectAsync().GetAwaiter().GetResult(); }
            catch (Exception) { return false; }
        }

        private T Call<T>(string method, object payload, out bool isError)
        {
            try
            {
                // Blocks the calling thread until the reply; any exception, a lost pipe included,
                // becomes isError with default(T).
                var result = _rpc.CallAsync<T>(method, payload).GetAwaiter().GetResult();
                isError = false;
                return result;
            }
            catch (Exception)
            {
                isError = true;
                return default(T);
            }
        }

        private async Task<bool> CallAsync(string method)
        {
            try
            {
                await _rpc.CallAsync(method).ConfigureAwait(false);
                return true;
            }
            catch (Exception) { return false; }
        }

        private void RaiseEvent(string method, PipeMessage message)
        {
            // An event without a payload gets a new empty one.
            var payload = message.GetPayload<VpnEventPayload>() ?? new VpnEventPayload();
            // Event names not listed here are ignored.
            switch (method)
            {
                case PipeMethods.Events.Connecting: Raise(OnConnecting, payload.Note); break;
                // Connected hands on the public IP instead of the note.
                case PipeMethods.Events.Connected: Raise(OnConnected, payload.PublicIp); break;
                case PipeMethods.Events.Reconnecting: Raise(OnReconnecting, payload.Note); break;
                case PipeMethods.Events.Disconnected: Raise(OnDisconnected, payload.Note); break;
                case PipeMethods.Events.EndOfRetries: Raise(OnEndCycle, payload.Note); break;
                case PipeMethods.Events.Faulted: Raise(OnCorrupted, payload.Note); break;
            }
        }

        /// <summary>
        /// Handlers run in order, off the pipe's read loop: they may call the service themselves.
        /// </summary>
        private void Raise(Action<string> handler, string info)
        {
            if (handler == null)
                return;
            // Each handler continues the previous task, so only one runs at a time and in arrival
            // order; the lock keeps two concurrent calls from branching the chain, and _disposed
            // is read when the handler runs, not when it is queued.
            lock (_rpc)
                _raised = _raised.ContinueWith(t => { if (!_disposed) handler(info); }, TaskScheduler.Default);
        }

        public void Dispose()
        {
            // Handlers still queued run their task but skip the handler.
            _disposed = true;
            _rpc.Dispose();
        }
    }
}
