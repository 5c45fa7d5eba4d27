/*
 * Provides the shared state machine for VPN tunnel implementations. Subclasses supply
 * ConnectAsync, DisconnectAsync and DisposeCore, and report progress through the protected Raise
 * helpers. Each helper updates state under one lock and builds an event-args snapshot inside it,
 * then invokes the matching event and swallows any handler exception. State, public IP and retry
 * count are read and written only under that lock, while an interlocked flag makes disposal run
 * once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace dradeTra.SharedKernel
{
    public abstract class VpnTunnelBase : IDisposable
    {
        /// <summary>
        /// Guards _state, _publicIp and _retryAttempt together, so readers and event snapshots see
        /// values that belong to the same moment.
        /// </summary>
        private readonly object _stateLock = new object();
        private VpnState _state;
        private string _publicIp;
        private int _retryAttempt;
        /// <summary>
        /// Holds 0 until Dispose runs, then 1. It is an int so Interlocked.Exchange can flip it
        /// atomically.
        /// </summary>
        private int _disposed;

        // ------------ contract properties ------------
        public abstract VpnProtocols Protocol { get; }
        public VpnState State { get { lock (_stateLock) return _state; } }
        public string PublicIp { get { lock (_stateLock) return _publicIp; } }
        public int RetryAttempt { get { lock (_stateLock) return _retryAttempt; } }
        public int MaxRetries { get; set; } = 10;

        // ------------ events ------------
        public event Action<VpnTunnelEventArgs> Connecting;
        public event Action<VpnTunnelEventArgs> Connected;
        public event Action<VpnTunnelEventArgs> Reconnecting;
        public event Action<VpnTunnelEventArgs> Disconnected;
        public event Action<VpnTunnelEventArgs> EndOfRetries;
        public event Action<VpnTunnelEventArgs> Faulted;
        public event Action<VpnTunnelEventArgs> Notice;

        // ------------ tunnel methods ------------
        public abstract Task ConnectAsync(CancellationToken ct = default);
        public abstract Task DisconnectAsync(CancellationToken ct = default);
        public virtual async Task ReconnectAsync(CancellationToken ct = default)
        {
            // Disconnect runs before connect with the same token. If disconnect throws or is
            // cancelled, connect never runs.
            await DisconnectAsync(ct).ConfigureAwait(false);
            await ConnectAsync(ct).ConfigureAwait(false);
        }
        public virtual void ClearFault()
        {
            // Returns to Idle with zero retries but keeps the last known public IP.
            lock (_stateLock)
            {
                _state = VpnState.Idle;
                _retryAttempt = 0;
            }
        }

        // ------------ protected helpers (atomic state machine) ------------
        protected VpnTunnelEventArgs Snapshot(string note = null)
        {
            lock (_stateLock) return new VpnTunnelEventArgs
            {
                State = _state,
                PublicIp = _publicIp,
                Protocol = Protocol,
                RetryAttempt = _retryAttempt,
                MaxRetries = MaxRetries,
                Note = note
            };
        }
        /// <summary>
        /// A null ip keeps the previous address, so later transitions such as Disconnected still
        /// report it. The args are built inside the lock, so they match the state just written.
        /// </summary>
        protected VpnTunnelEventArgs SetState(VpnState newState, string note = null, string ip = null)
        {
            lock (_stateLock)
            {
                _state = newState;
                if (ip != null) _publicIp = ip;
                return new VpnTunnelEventArgs
                {
                    State = _state,
                    PublicIp = _publicIp,
                    Protocol = Protocol,
                    RetryAttempt = _retryAttempt,
                    MaxRetries = MaxRetries,
                    Note = note
                };
            }
        }
        protected void ResetRetryCounter() { lock (_stateLock) _retryAttempt = 0; }
        /// <summary>
        /// Returns the new value, so the first call after a reset returns 1. This class never
        /// compares it against MaxRetries.
        /// </summary>
        protected int BumpRetryCounter() { lock (_stateLock) return ++_retryAttempt; }

        protected void RaiseConnecting() { var e = SetState(VpnState.Connecting); SafeInvoke(Connecting, e); }
        /// <summary>
        /// The counter is reset after the snapshot, so the Connected args still carry the count
        /// that led to success, for example RetryAttempt 3 after three attempts.
        /// </summary>
        protected void RaiseConnected(string ip) { var e = SetState(VpnState.Connected, ip: ip); ResetRetryCounter(); SafeInvoke(Connected, e); }
        protected void RaiseReconnecting() { var e = SetState(VpnState.Reconnecting); SafeInvoke(Reconnecting, e); }
        protected void RaiseDisconnected() { var e = SetState(VpnState.Disconnected); SafeInvoke(Disconnected, e); }
        /// <summary>
        /// Leaves state unchanged and only reports the current state and retry count.
        /// </summary>
        protected void RaiseEndOfRetries() { var e = Snapshot(); SafeInvoke(EndOfRetries, e); }
        protected void RaiseFaulted(string reason) { var e = SetState(VpnState.Faulted, reason); SafeInvoke(Faulted, e); }
        protected void RaiseNotice(string note) { var e = Snapshot(note); SafeInvoke(Notice, e); }

        /// <summary>
        /// Called after SetState or Snapshot has released the lock, so a slow handler does not
        /// block readers of State.
        /// </summary>
        private static void SafeInvoke(Action<VpnTunnelEventArgs> handler, VpnTunnelEventArgs args)
        {
            if (handler == null) return;
            try { handler(args); } catch { /* handler exceptions are swallowed */ }
        }

        // ------------ disposal ------------
        protected bool IsDisposed => _disposed != 0;
        public void Dispose()
        {
            // Second and later calls, including concurrent ones, return here, so DisposeCore runs
            // at most once.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            DisposeCore();
            GC.SuppressFinalize(this);
        }
        protected abstract void DisposeCore();
    }
}
