using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.PushRelay;
using Seldevex.Core.Domain.Models.Settings;

namespace Seldevex.PushRelay.Socket
{
	/// <summary>
	/// Keeps the desktop-owned relay socket available whenever Seldevex is running and relay push
	/// is both selected and able to work on this device. Settings, capabilities and
	/// registration changes all converge through the same idempotent reconcile pass.
	/// </summary>
	public sealed class RelaySocketCoordinator : IRelaySocketCoordinator, IRelayHealth, IAsyncDisposable
	{
		/// <summary>
		/// The time limit for the notification handler before the event is acknowledged anyway.
		/// </summary>
		private static readonly TimeSpan HandleBudget = TimeSpan.FromSeconds(25);

		// Quick steps first, so a relay glitch costs seconds instead of minutes (see
		// ReconnectBackoff.Delay); after that the delay doubles up to the ceiling.
		private static readonly TimeSpan[] RetryDelays =
		[
			TimeSpan.FromSeconds(5),
			TimeSpan.FromSeconds(15),
			TimeSpan.FromSeconds(30),
			TimeSpan.FromMinutes(1),
			TimeSpan.FromMinutes(2)
		];
		/// <summary>
		/// This caps the backoff before jitter, so a scheduled retry can still land at up to about
		/// 22.5 minutes.
		/// </summary>
		private static readonly TimeSpan RetryCeiling = TimeSpan.FromMinutes(15);

		// Minimum retry spacing when reconnecting right away cannot change the server's answer.
		private static readonly TimeSpan TerminalRetryDelay = TimeSpan.FromMinutes(5);

		private readonly ISeldevexRelaySocketClient _socket;
		private readonly IPushRelayRegistrationService _registration;
		private readonly IPushRelayNotificationHandler _handler;
		private readonly IPreferencesService _preferences;
		private readonly IPlatformCapabilities _capabilities;
		private readonly ILogger _logger = Log.ForContext<RelaySocketCoordinator>();
		/// <summary>
		/// This serializes whole passes, including the awaited socket start and stop. _gate only
		/// guards field reads and writes and is never held across an await.
		/// </summary>
		private readonly SemaphoreSlim _reconcileLock = new(1, 1);
		private readonly object _gate = new();

		private CancellationTokenSource _lifetime;
		private CancellationTokenSource _retry;
		private bool _started;
		private bool _socketConnected;
		private RelaySocketOutageKind _lastOutage;
		private bool _isReconnecting;
		private bool _reconciling;
		private bool _reconcileAgain;
		/// <summary>
		/// Null after stop, so the next start logs its verdict again.
		/// </summary>
		private bool? _wanted; // last reconcile verdict, to log wanted/unwanted transitions once
		private DateTimeOffset? _lastChange;
		/// <summary>
		/// Set by the first device_revoked refusal and cleared by the second one for the same
		/// device. Because of that, the third refusal asks for a new registration again.
		/// </summary>
		private Guid? _revokedDeviceId;
		/// <summary>
		/// This counts the retries scheduled since the last successful connection, not failed
		/// passes as such. SocketConnected resets it.
		/// </summary>
		private int _failedReconciles;

		public RelaySocketCoordinator(
			ISeldevexRelaySocketClient socket,
			IPushRelayRegistrationService registration,
			IPushRelayNotificationHandler handler,
			IPreferencesService preferences,
			IPlatformCapabilities capabilities)
		{
			_socket = socket;
			_registration = registration;
			_handler = handler;
			_preferences = preferences;
			_capabilities = capabilities;
		}

		public bool IsSocketConnected
		{
			get { lock (_gate) return _socketConnected; }
		}

		public bool IsFallbackActive
		{
			// Fallback is reported only while relay is selected and the socket is down; while
			// stopped, nothing is in fallback.
			get { lock (_gate) return _started && IsRelaySelected && !_socketConnected; }
		}

		public DateTimeOffset? LastChangeUtc
		{
			get { lock (_gate) return _lastChange; }
		}

		public RelaySocketOutageKind LastOutage
		{
			get { lock (_gate) return _lastOutage; }
		}

		public bool IsReconnecting
		{
			get { lock (_gate) return _isReconnecting; }
		}

		public event EventHandler Changed;

		private bool IsRelaySelected =>
			SettingAvailability.IsAvailable(PlatformSetting.PushRelay, _capabilities)
			&& _preferences.SyncMethod == SyncMethod.PushRelay;

		/// <summary>
		/// Calling this again while started does nothing. Handlers are attached outside the lock,
		/// and a pass can start only after _started is set.
		/// </summary>
		public Task StartAsync(CancellationToken cancellationToken = default)
		{
			lock (_gate)
			{
				if (_started) return Task.CompletedTask;

				_started = true;
				_lifetime = new CancellationTokenSource();
			}

			_preferences.PreferenceChanged += PreferenceChanged;
			_registration.SnapshotChanged += SnapshotChanged;
			_socket.Connected += SocketConnected;
			_socket.Disconnected += SocketDisconnected;
			_socket.EventReceived += SocketEventReceived;
			_socket.EventFailed += SocketEventFailed;

			// Health subscribers hear about the start before the first pass, because the pass may
			// take a while to connect.
			RaiseChanged();
			return ReconcileAsync(cancellationToken);
		}

		public async Task StopAsync()
		{
			CancellationTokenSource lifetime;

			lock (_gate)
			{
				// A second stop, or a stop before any start, returns without touching the socket.
				if (!_started) return;

				_started = false;
				lifetime = _lifetime;
				_lifetime = null;
				_retry?.Cancel();
				_retry = null;
			}

			_preferences.PreferenceChanged -= PreferenceChanged;
			_registration.SnapshotChanged -= SnapshotChanged;
			_socket.Connected -= SocketConnected;
			_socket.Disconnected -= SocketDisconnected;
			_socket.EventReceived -= SocketEventReceived;
			_socket.EventFailed -= SocketEventFailed;

			// Cancelling the lifetime ends a running pass, any delayed retry (linked to it) and
			// any reconcile waiting on the lock.
			lifetime?.Cancel();
			lifetime?.Dispose();

			await _socket.StopAsync().ConfigureAwait(false);

			// State is reset only after the socket has stopped, so a Disconnected raised during
			// the stop cannot overwrite it.
			lock (_gate) _wanted = null;
			SetState(false, RelaySocketOutageKind.None, false);
		}

		public async Task RequestReconnectAsync()
		{
			RelaySocketOutageKind outage;
			lock (_gate)
			{
				if (!_started) return;

				// A pending retry is abandoned: the reconnect owns the connection now.
				_retry?.Cancel();
				_retry = null;
				outage = _lastOutage;
			}

			var state = _socket.State;
			// An open socket is left untouched. The pending retry has already been cancelled
			// above, which does no harm in this case.
			if (state == RelaySocketConnectionState.Connected) return;

			_logger.Information("Relay socket reconnect requested (state {State}, outage {Outage}).", state, outage);

			// StopAsync cancels the client's own in-flight retry loop before connecting again.
			if (state == RelaySocketConnectionState.Reconnecting) await _socket.StopAsync().ConfigureAwait(false);

			await ReconcileAsync(CancellationToken.None).ConfigureAwait(false);
		}

		public async ValueTask DisposeAsync()
		{
			await StopAsync().ConfigureAwait(false);
			_reconcileLock.Dispose();
		}

		// The only preference this reacts to is the sync method.
		private void PreferenceChanged(object sender, string propertyName)
		{
			if (propertyName != nameof(IPreferencesService.SyncMethod)) return;

			RaiseChanged();
			// Fire-and-forget: the event source is not held up. Cancellation is ended inside
			// ReconcileAsync, while other failures stay on the discarded task.
			_ = ReconcileAsync(CancellationToken.None);
		}

		private void SnapshotChanged(object sender, PushRelayRegistrationSnapshot snapshot)
		{
			// The device or its availability may have changed: reconcile decides.
			_ = ReconcileAsync(CancellationToken.None);
		}

		// Single-flight: a caller finding a pass already running leaves immediately and the
		// running pass loops once more.
		private async Task ReconcileAsync(CancellationToken cancellationToken)
		{
			lock (_gate)
			{
				if (!_started || _lifetime is null) return;
				// This is checked inside the lock, before the pending retry is cancelled. A retry
				// whose token has fired therefore cannot cancel the retry that replaced it.
				cancellationToken.ThrowIfCancellationRequested();

				// A pending retry is for the situation this pass is about to re-read -
				// abandon it the same way RequestReconnectAsync does.
				_retry?.Cancel();
				_retry = null;

				if (_reconciling)
				{
					// The pending retry was already cancelled above. The running pass re-reads the
					// settings, so no work is lost.
					_reconcileAgain = true;
					return;
				}

				_reconciling = true;
				_reconcileAgain = false;
			}

			try
			{
				while (true)
				{
					CancellationToken lifetime;
					lock (_gate)
					{
						if (!_started || _lifetime is null)
						{
							_reconciling = false;
							return;
						}

						lifetime = _lifetime.Token;
					}

					// A pass triggered during this wait is not lost; _reconcileAgain makes the
					// loop go round once more.
					await _reconcileLock.WaitAsync(lifetime).ConfigureAwait(false);
					try
					{
						await ReconcilePassAsync(lifetime).ConfigureAwait(false);
					}
					finally
					{
						_reconcileLock.Release();
					}

					lock (_gate)
					{
						if (!_reconcileAgain)
						{
							_reconciling = false;
							return;
						}

						_reconcileAgain = false;
					}
				}
			}
			catch (OperationCanceledException)
			{
				// The lifetime ended: the flag must not strand the next reconcile.
				lock (_gate) _reconciling = false;
			}
			catch
			{
				lock (_gate) _reconciling = false;
				throw;
			}
		}

		private async Task ReconcilePassAsync(CancellationToken lifetime)
		{
			try
			{
				// The setting is read live on every pass, never cached: toggling it off must
				// close the socket, and on again must reconnect within one reconcile.
				var snapshot = _registration.Snapshot;
				// Checked in order: sync method, then availability, then device. The first one
				// that fails names the blocker in the log.
				var blocker = IsRelaySelected
					? (snapshot.Availability == PushRelayAvailability.Available
							? (snapshot.DeviceId.HasValue ? null : "no device")
							: "availability")
					: "sync method";

				var wanted = blocker is null;
				bool verdictChanged;
				lock (_gate)
				{
					verdictChanged = _wanted != wanted;
					_wanted = wanted;
				}

				if (!wanted)
				{
					if (verdictChanged) _logger.Information("Relay socket not wanted ({Blocker}); stopping it.", blocker);
					// Stopping can raise Disconnected with reason Stopped. SetState then gets the
					// same values, and the second call changes nothing.
					if (_socket.State != RelaySocketConnectionState.Stopped) await _socket.StopAsync().ConfigureAwait(false);
					SetState(false, RelaySocketOutageKind.None, false);
					return;
				}

				if (verdictChanged) _logger.Information("Relay socket wanted (sync method, availability and device ready); starting it.");

				// Connecting or negotiating: leave it be. The client already retries on its own.
				if (_socket.State is RelaySocketConnectionState.Starting
					or RelaySocketConnectionState.Retrying
					or RelaySocketConnectionState.Reconnecting)
				{
					return;
				}

				var result = await _socket.StartAsync(lifetime).ConfigureAwait(false);
				// A successful start does not reset the counter here; SocketConnected does that
				// when the Connected event arrives.
				if (result.IsConnected) return;

				var suggested = result.RetryAfterSeconds is { } seconds ? TimeSpan.FromSeconds(seconds) : (TimeSpan?)null;
				// The counter advances even when a server hint is present. The hint only raises
				// the floor, so the longer of the two delays wins.
				var delay = NextRetryDelay(suggested);

				if (result.Outcome == RelaySocketStartOutcome.DeviceNotRegistered)
				{
					// The binding vanished between the snapshot and the connect.
					_registration.RequestSync(PushRelaySyncReason.MissingRelationship);
				}
				else if (result.Problem is { Reason: "device_revoked" })
				{
					// The first refusal of a device asks for a fresh registration; a repeated
					// refusal of the same device waits the terminal delay instead.
					bool sameDevice;
					lock (_gate)
					{
						// Comparing nullable Guids: if the snapshot has lost its device, two
						// refusals in a row with no device also count as the same device.
						sameDevice = _revokedDeviceId == snapshot.DeviceId;
						_revokedDeviceId = sameDevice ? null : snapshot.DeviceId;
					}

					// The same-device case takes a second step from the counter. NextRetryDelay
					// already advanced it once above.
					if (sameDevice) delay = NextRetryDelay(TerminalRetryDelay);
					else _registration.RequestSync(PushRelaySyncReason.DesignatedDeviceUnavailable);
				}

				_logger.Information(
					"Relay socket did not open ({Outcome}/{Reason}); trying again in {Delay}.",
					result.Outcome, result.Problem?.Reason, delay);

				ScheduleRetry(delay, lifetime);
			}
			catch (OperationCanceledException)
			{
				// Stopping: leave at once so nothing reconnects late.
			}
			catch (Exception ex)
			{
				// A failed pass still keeps the socket alive by scheduling a retry. Without it,
				// the socket would stay down until the next setting or snapshot change.
				var delay = NextRetryDelay(null);
				_logger.Warning(ex, "Relay socket reconcile failed; trying again in {Delay}.", delay);
				ScheduleRetry(delay, lifetime);
			}
		}

		private TimeSpan NextRetryDelay(TimeSpan? minimum)
		{
			int attempt;
			// The counter is read and incremented together, so concurrent passes and disconnects
			// each get a different step.
			lock (_gate) attempt = _failedReconciles++;

			var delay = ReconnectBackoff.Delay(RetryDelays, RetryCeiling, attempt);
			if (minimum is { } floor && floor > delay) delay = floor;

			return ReconnectBackoff.Jitter(delay);
		}

		private void ScheduleRetry(TimeSpan delay, CancellationToken lifetime)
		{
			CancellationTokenSource retry;
			lock (_gate)
			{
				if (!_started) return;

				// Only one retry is pending at any time; a newer one replaces the older.
				_retry?.Cancel();
				retry = _retry = CancellationTokenSource.CreateLinkedTokenSource(lifetime);
			}

			// Detached on purpose: the signalling pass must not wait out the delay.
			_ = Task.Run(async () =>
			{
				try
				{
					await Task.Delay(delay, retry.Token).ConfigureAwait(false);
					// The retry token goes along with the reconcile, so a retry that was cancelled
					// after its delay ended does not start a pass.
					await ReconcileAsync(retry.Token).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
					// A reconnect, a newer retry or stop replaced or cancelled the retry.
				}
				finally
				{
					lock (_gate)
					{
						if (ReferenceEquals(_retry, retry)) _retry = null;
					}

					retry.Dispose();
				}
			});
		}

		private void SocketConnected(object sender, RelaySocketHello hello)
		{
			_logger.Information("Relay socket connected.");

			lock (_gate)
			{
				_revokedDeviceId = null;
				// A successful connect also forgets an earlier revocation, so a later refusal
				// counts as a first one again.
				_failedReconciles = 0;
			}

			SetState(true, RelaySocketOutageKind.None, false);
		}

		private void SocketDisconnected(object sender, RelaySocketDisconnection disconnection)
		{
			_logger.Information(
				"Relay socket disconnected ({Reason}, retrying={Retrying}).",
				disconnection.Reason, disconnection.WillReconnect);

			switch (disconnection.Reason)
			{
				// Transient network or relay restart: the client is reconnecting on its own.
				case RelaySocketDisconnectReason.ConnectionLost:
				case RelaySocketDisconnectReason.RelayRestarting:
					SetState(false, RelaySocketOutageKind.ConnectionLost, disconnection.WillReconnect);
					break;

				// Replaced with a reconnect under way is no outage; otherwise recovery is needed.
				case RelaySocketDisconnectReason.Replaced:
					if (disconnection.WillReconnect)
					{
						SetState(false, RelaySocketOutageKind.None, true);
					}
					else
					{
						SetState(false, RelaySocketOutageKind.RecoveryRequired, false);
					}
					break;

				case RelaySocketDisconnectReason.Stopped:
					SetState(false, RelaySocketOutageKind.None, false);
					break;

				default:
					SetState(false, RelaySocketOutageKind.RecoveryRequired, false);
					break;
			}

			// This is a second switch: the state is published first, and only then does recovery
			// start.
			switch (disconnection.Reason)
			{
				// Revoked schedules no retry. The registration sync raises SnapshotChanged, and
				// that starts the next pass.
				case RelaySocketDisconnectReason.Revoked:
					_registration.RequestSync(PushRelaySyncReason.DesignatedDeviceUnavailable);
					break;

				// Retrying immediately just arrives at the same answer a second later, and the
				// connect limit counts those attempts like any other.
				case RelaySocketDisconnectReason.Replaced when !disconnection.WillReconnect:
				case RelaySocketDisconnectReason.Abuse:
				case RelaySocketDisconnectReason.SignInRequired:
				case RelaySocketDisconnectReason.Refused:
				{
					var delay = NextRetryDelay(TerminalRetryDelay);
					lock (_gate)
					{
						// This runs while _gate is held, and ScheduleRetry takes the same lock
						// again. That works only because Monitor locks are re-entrant.
						if (_lifetime is { } lifetime) ScheduleRetry(delay, lifetime.Token);
					}
					break;
				}
			}
		}

		private void SocketEventReceived(object sender, RelaySocketEvent relayEvent)
		{
			// The event is handled off the raising thread, so one slow handler does not block the
			// socket client's event dispatch.
			_ = HandleEventAsync(relayEvent);
		}

		private async Task HandleEventAsync(RelaySocketEvent relayEvent)
		{
			// Stays Failed when the handler times out or throws; that value is only used for the
			// log below.
			var outcome = PushRelayNotificationOutcome.Failed;

			try
			{
				// Bounded so a slow handler cannot hold back the acknowledgement. On budget
				// exceeded the handler keeps running in the background and its result is
				// discarded.
				outcome = await _handler
					.HandleAsync(relayEvent.Payload, CancellationToken.None)
					.WaitAsync(HandleBudget)
					.ConfigureAwait(false);
			}
			catch (TimeoutException)
			{
				_logger.Debug("Relay socket event {EventId} ({Kind}) is still being handled; acknowledging it.", relayEvent.EventId, relayEvent.Kind);
			}
			catch (Exception ex)
			{
				_logger.Warning(ex, "Relay socket event {EventId} ({Kind}) could not be handled.", relayEvent.EventId, relayEvent.Kind);
			}

			// Events without an id, or that arrive while the socket is down, go unacknowledged and
			// may be delivered again.
			if (string.IsNullOrEmpty(relayEvent.EventId) || !_socket.IsConnected) return;

			try
			{
				await _socket.AckAsync([ relayEvent.EventId ]).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// Unacknowledged, the event may be delivered again.
				_logger.Debug(ex, "Relay event {EventId} was handled ({Outcome}) but not acknowledged.", relayEvent.EventId, outcome);
			}
		}

		private void SocketEventFailed(object sender, RelaySocketEventFailure failure)
		{
			_logger.Warning(failure.Error, "Relay socket event could not be read: {Reason}.", failure.Reason);
		}

		private void SetState(bool connected, RelaySocketOutageKind outage, bool reconnecting)
		{
			lock (_gate)
			{
				// Nothing is raised when the state has not changed. Because of this, repeated stop
				// and disconnect paths cause no extra notifications.
				if (_socketConnected == connected && _lastOutage == outage && _isReconnecting == reconnecting) return;

				if (_socketConnected != connected)
				{
					_socketConnected = connected;
					// Only a change in connectivity moves the timestamp; a change in outage kind
					// or reconnect flag does not.
					_lastChange = DateTimeOffset.UtcNow;
				}

				_lastOutage = outage;
				_isReconnecting = reconnecting;
			}

			RaiseChanged();
		}

		private void RaiseChanged()
		{
			try
			{
				// This runs outside _gate, so a subscriber that reads the health properties cannot
				// deadlock.
				Changed?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				_logger.Warning(ex, "A relay health subscriber threw.");
			}
		}
	}
}
