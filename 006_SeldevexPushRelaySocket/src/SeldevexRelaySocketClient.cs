using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using Serilog;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.PushRelay;
using Seldevex.PushRelay.Socket.Transport;

namespace Seldevex.PushRelay.Socket;

/// <summary>
/// Keeps one relay socket session alive for the device: dials, decrypts events, replays the unacked
/// backlog over HTTP and reconnects with backoff. Stop runs on sign-in loss, revocation, refusal,
/// or when replacements exceed the allowed rate.
/// </summary>
public sealed class SeldevexRelaySocketClient : ISeldevexRelaySocketClient, IAsyncDisposable
{
    private readonly IPushRelayTokenProvider _tokens;
    private readonly IPushRelayClient _relay;
    private readonly IPushRelayDeviceIdentityStore _identityStore;
    private readonly IPushRelaySocketKeyStore? _keyStore;
    private readonly IRelayHubConnectionFactory _connections;
    private readonly SeldevexRelaySocketOptions _options;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger _logger = Log.ForContext<SeldevexRelaySocketClient>();

    /// <summary>
    /// Serializes StartCoreAsync and StopCoreAsync so a start and a stop never interleave.
    /// Reconnect paths that must stop always do so from a fresh task, because the stop waits on the
    /// reconnect task.
    /// </summary>
    private readonly SemaphoreSlim _lifecycle = new(1, 1);
    /// <summary>
    /// Guards _session and _replacedReconnects. It is held only briefly and never across an await.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Holds the times of recent reconnects after a "replaced" bye. Entries older than
    /// ReplacedReconnectWindow are pruned lazily on the next claim.
    /// </summary>
    private readonly Queue<DateTimeOffset> _replacedReconnects = new();
    private Session? _session;
    /// <summary>
    /// Kept as an int so Volatile can read and write it. Callers on any thread see the latest state
    /// without taking _gate.
    /// </summary>
    private int _state; // RelaySocketConnectionState, atomic.
    private RelaySocketHello? _lastHello;

    public SeldevexRelaySocketClient(
        IPushRelayTokenProvider tokens,
        IPushRelayClient relay,
        IPushRelayDeviceIdentityStore identityStore,
        IRelayHubConnectionFactory connections,
        IPushRelaySocketKeyStore? keyStore = null,
        SeldevexRelaySocketOptions? options = null,
        TimeProvider? timeProvider = null)
    {
        _tokens = tokens ?? throw new ArgumentNullException(nameof(tokens));
        _relay = relay ?? throw new ArgumentNullException(nameof(relay));
        _identityStore = identityStore ?? throw new ArgumentNullException(nameof(identityStore));
        _connections = connections ?? throw new ArgumentNullException(nameof(connections));
        _keyStore = keyStore;
        _options = options ?? new SeldevexRelaySocketOptions();
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public bool IsConnected => State == RelaySocketConnectionState.Connected;

    public RelaySocketConnectionState State
    {
        get => (RelaySocketConnectionState)Volatile.Read(ref _state);
        private set => Volatile.Write(ref _state, (int)value);
    }

    public RelaySocketHello? LastHello => Volatile.Read(ref _lastHello);

    public event EventHandler<RelaySocketHello>? Connected;
    public event EventHandler<RelaySocketEvent>? EventReceived;
    public event EventHandler<RelaySocketEventFailure>? EventFailed;
    public event EventHandler<RelaySocketDisconnection>? Disconnected;

    /// <summary>
    /// Task.Run keeps the caller's synchronization context out of the lifecycle code. An
    /// already-cancelled token fails the task before anything runs.
    /// </summary>
    public Task<RelaySocketStartResult> StartAsync(CancellationToken cancellationToken = default)
        => Task.Run(() => StartCoreAsync(cancellationToken), cancellationToken);

    public Task StopAsync()
        => Task.Run(() => StopCoreAsync(final: null));

    public Task<int> AckAsync(IReadOnlyCollection<string> eventIds, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(eventIds);

        var count = eventIds.Count;
        // The relay accepts between 1 and 500 ids per ack. Both bounds are checked up front, so an
        // empty or oversized batch never reaches the socket.
        if (count > 500 || count == 0)
        {
            throw new ArgumentException($"Pass 1 to {500} event ids.", nameof(eventIds));
        }

        // Copies the ids once, so the validated set is exactly the set sent even if the caller's
        // collection later changes.
        var ids = eventIds.ToArray();
        foreach (var id in ids)
        {
            // Only hyphenated "D" format GUIDs pass, and Guid.Empty is rejected. Anything else
            // cannot be a relay event id.
            if (!Guid.TryParseExact(id, "D", out var parsed) || parsed == Guid.Empty)
            {
                throw new ArgumentException($"'{id}' is not a relay event id.", nameof(eventIds));
            }
        }

        return Task.Run(async () =>
        {
            var connection = CurrentConnection();
            // The connection reference and the state are read separately. A close between the two
            // reads can still make the ack fail inside connection.AckAsync.
            if (connection is null || !IsConnected)
            {
                throw new InvalidOperationException("The relay socket is not connected.");
            }

            return await connection.AckAsync(ids, cancellationToken).ConfigureAwait(false);
        }, cancellationToken);
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync().ConfigureAwait(false);
    }

    private IRelayHubConnection? CurrentConnection()
    {
        lock (_gate)
        {
            return _session?.Connection;
        }
    }

    private async Task<RelaySocketStartResult> StartCoreAsync(CancellationToken cancellationToken)
    {
        await _lifecycle.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            Session? active;
            lock (_gate)
            {
                active = _session;
            }

            // A session already exists, whether connected or reconnecting. The call reports on it
            // instead of dialing a second connection.
            if (active is not null)
            {
                return new RelaySocketStartResult(IsConnected
                    ? RelaySocketStartOutcome.Connected
                    : RelaySocketStartOutcome.AlreadyRunning,
                    Hello: LastHello);
            }

            var identity = await _identityStore.LoadAsync(cancellationToken).ConfigureAwait(false);
            if (identity is null)
            {
                return new RelaySocketStartResult(RelaySocketStartOutcome.DeviceNotRegistered);
            }

            PushRelayAccessToken token;
            try
            {
                token = await _tokens.GetTokenAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (PushRelayApiException exception)
            {
                // The same classification as the well-known failure below. Sign-in problems are
                // reported distinctly so the caller can prompt, and everything else counts as
                // temporarily unavailable.
                return new RelaySocketStartResult(exception.IsSignInRequired
                    ? RelaySocketStartOutcome.SignInRequired
                    : RelaySocketStartOutcome.Unavailable,
                    exception.Problem,
                    Error: exception);
            }

            PushRelaySocketInfo? socketInfo;
            PushRelayWellKnown wellKnown;
            try
            {
                wellKnown = await _relay.GetWellKnownAsync(cancellationToken).ConfigureAwait(false);
                socketInfo = wellKnown.Socket;
            }
            catch (PushRelayApiException exception)
            {
                return new RelaySocketStartResult(exception.IsSignInRequired
                    ? RelaySocketStartOutcome.SignInRequired
                    : RelaySocketStartOutcome.Unavailable,
                    exception.Problem,
                    Error: exception);
            }

            // The relay publishes no socket endpoint, so there is nothing to dial.
            if (socketInfo is null)
            {
                return new RelaySocketStartResult(RelaySocketStartOutcome.SocketUnavailable);
            }

            var deviceKey = await LoadDeviceKeyAsync(cancellationToken).ConfigureAwait(false);
            // When the relay publishes socket keys, events will arrive encrypted. Without a device
            // key none could be read, so the start fails now rather than connecting to drop every
            // event.
            if (socketInfo.Keys is { Count: > 0 } && deviceKey is null)
            {
                return new RelaySocketStartResult(RelaySocketStartOutcome.SocketKeyMissing);
            }

            var session = new Session(identity.DeviceId, deviceKey, socketInfo,
                ResolveHubUri(token.RelayBaseUri, socketInfo.Path));

            // The session is published before dialing so StopAsync can find and cancel it while
            // ConnectAsync is still running.
            lock (_gate)
            {
                _session = session;
            }

            State = RelaySocketConnectionState.Connecting;

            RelaySocketStartResult? result = null;
            try
            {
                result = await ConnectAsync(session, cancellationToken).ConfigureAwait(false);
                return result;
            }
            finally
            {
                // On a failed or cancelled first connect the session is torn down completely. The
                // next StartAsync then begins from scratch, and no reconnect loop is left running.
                if (result is not { IsConnected: true })
                {
                    lock (_gate)
                    {
                        _session = null;
                    }

                    State = RelaySocketConnectionState.Stopped;
                    session.Lifetime.Cancel();
                    await session.DisposeConnectionAsync().ConfigureAwait(false);
                }
            }
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    private async Task StopCoreAsync(RelaySocketDisconnection? final)
    {
        await _lifecycle.WaitAsync().ConfigureAwait(false);
        try
        {
            Session? session;
            lock (_gate)
            {
                session = _session;
                _session = null;
            }

            if (session is null)
            {
                return;
            }

            // Stopping is set before cancelling so a close callback fired by the cancellation
            // returns early instead of scheduling a reconnect.
            session.Stopping = true;
            session.Lifetime.Cancel();

            // The state is read before being overwritten; a Disconnected event is raised only if a
            // connection actually existed or a reason was supplied.
            var wasConnected = IsConnected;
            State = RelaySocketConnectionState.Stopped;
            Volatile.Write(ref _lastHello, null);

            // Waits for the reconnect loop to finish so it cannot adopt a new connection after
            // this point. Its errors are logged only, because the stop must still complete.
            var reconnect = session.ReconnectTask;
            if (reconnect is not null)
            {
                try
                {
                    await reconnect.ConfigureAwait(false);
                }
                catch (Exception exception) when (exception is not OutOfMemoryException)
                {
                    _logger.Debug(exception, "Relay socket reconnect loop ended with an error.");
                }
            }

            await session.DisposeConnectionAsync().ConfigureAwait(false);

            // A stop driven by a close or refusal always reports its reason. A plain stop is
            // reported only when the client was connected.
            if (wasConnected || final is not null)
            {
                Raise(Disconnected, final ?? new RelaySocketDisconnection(RelaySocketDisconnectReason.Stopped));
            }
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    /// <summary>Dials until connected, the attempt ends, or cancelled.</summary>
    private async Task<RelaySocketStartResult> ConnectAsync(Session session, CancellationToken cancellationToken)
    {
        // Counts redials in this call. It allows only one token refresh after a 401.
        var attempt = 0;

        while (true)
        {
            if (session.Lifetime.IsCancellationRequested)
            {
                return new RelaySocketStartResult(RelaySocketStartOutcome.Unavailable,
                    Error: new OperationCanceledException("The socket client was stopped."));
            }

            var settings = new RelayHubConnectionSettings(
                session.HubUri,
                session.DeviceId,
                GetAccessTokenAsync);

            var connection = _connections.Create(settings);
            // RunContinuationsAsynchronously keeps the hello handler from running this method's
            // continuation inline on the hub's receive thread.
            var helloSource = new TaskCompletionSource<RelaySocketHello>(TaskCreationOptions.RunContinuationsAsynchronously);
            var attemptState = new Attempt(connection, helloSource);

            // Handlers capture this specific attempt. Callbacks from a superseded connection are
            // then recognized through IsCurrent and ignored.
            connection.OnHello(hello => OnHelloAsync(session, attemptState, hello));
            connection.OnEvent(message => OnEventAsync(session, attemptState, message));
            connection.OnBye(reason => OnByeAsync(session, attemptState, reason));
            connection.Closed += error => OnClosedAsync(session, attemptState, error);

            // Adoption fails only once the session is stopping. The connection just created must
            // then be disposed here, because no one else owns it.
            if (!await session.TryAdoptAsync(attemptState).ConfigureAwait(false))
            {
                await connection.DisposeAsync().ConfigureAwait(false);
                return new RelaySocketStartResult(RelaySocketStartOutcome.Unavailable,
                    Error: new OperationCanceledException("The socket client was stopped."));
            }

            // The timeout is linked to both the caller's token and the session lifetime, so a stop
            // also aborts a dial in progress.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, session.Lifetime.Token);
            timeout.CancelAfter(_options.ConnectTimeout);

            try
            {
                await connection.StartAsync(timeout.Token).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OutOfMemoryException)
            {
                // timedOut is true only when the linked source fired and the caller's token did
                // not. That covers the ConnectTimeout or a session stop, not a caller cancel.
                var failure = Classify(exception, connection.LastProblem,
                    timedOut: timeout.IsCancellationRequested && !cancellationToken.IsCancellationRequested);

                await session.ReleaseAsync(attemptState).ConfigureAwait(false);

                // Rethrows a caller cancellation instead of turning it into a result.
                // ReconnectLoopAsync relies on the OperationCanceledException to leave its loop.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw;
                }

                // A 401 means the access token went stale between fetch and
                // use; one refetch-and-redial.
                if (failure.Problem is { Status: 401 } problem && problem.Reason != "device_revoked" && attempt == 0)
                {
                    _tokens.Invalidate();
                    attempt++;
                    continue;
                }

                _logger.Information("Relay socket connect failed: {Outcome} ({Code}/{Reason}).",
                    failure.Outcome, failure.Problem?.Code, failure.Problem?.Reason);
                return failure;
            }

            // Connected is set as soon as the transport is up, before the hello arrives, so acks
            // are accepted even if the relay is slow to greet.
            State = RelaySocketConnectionState.Connected;
            session.FailedAttempts = 0;

            _logger.Information("Relay socket connected to {HubUri}.", session.HubUri);

            RelaySocketHello? hello = null;
            try
            {
                hello = await helloSource.Task
                    .WaitAsync(_options.HelloTimeout, session.Lifetime.Token)
                    .ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                _logger.Warning("The relay sent no hello within {Timeout}.", _options.HelloTimeout);
            }
            catch (OperationCanceledException)
            {
            }

            // The connection closed while the hello was awaited, for example after the relay
            // rejected it. The close problem is returned as a refusal.
            if (attemptState.Closed)
            {
                return new RelaySocketStartResult(RelaySocketStartOutcome.Refused,
                    attemptState.CloseProblem,
                    Error: attemptState.CloseError);
            }

            // No hello arrived in time. Connected is still raised once with null args so
            // subscribers learn the socket is up.
            if (hello is null && !attemptState.HelloRaised)
            {
                attemptState.HelloRaised = true;
                Raise(Connected, null!);
            }

            return new RelaySocketStartResult(RelaySocketStartOutcome.Connected, Hello: hello);
        }
    }

    private async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
    {
        var token = await _tokens.GetTokenAsync(cancellationToken).ConfigureAwait(false);
        return token.Token;
    }

    private Task OnHelloAsync(Session session, Attempt attempt, RelaySocketHello hello)
    {
        // A late hello from a replaced or released attempt must not overwrite LastHello or raise
        // Connected.
        if (!session.IsCurrent(attempt))
        {
            return Task.CompletedTask;
        }

        Volatile.Write(ref _lastHello, hello);
        attempt.Hello.TrySetResult(hello);

        if (!attempt.HelloRaised)
        {
            attempt.HelloRaised = true;
            Raise(Connected, hello);
        }

        // Replay runs at most once per attempt and only when the relay reports a backlog. It runs
        // off the callback thread so hub message handling is not blocked.
        if (_options.ReplayUnackedOnConnect && hello.UnackedEvents > 0 && !attempt.ReplayStarted)
        {
            attempt.ReplayStarted = true;
            _ = Task.Run(() => ReplayUnackedAsync(session, attempt));
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Recovers the socket's unacked backlog over the device inbox, page by
    /// page while the relay reports more.
    /// </summary>
    private async Task ReplayUnackedAsync(Session session, Attempt attempt)
    {
        // A null since asks for the first page. Each later page continues from the cursor the
        // relay returned.
        Guid? since = null;
        var replayed = 0;

        try
        {
            while (!attempt.Closed && !session.Lifetime.IsCancellationRequested)
            {
                var page = await _relay
                    .ListDeviceEventsAsync(
                        session.DeviceId,
                        since,
                        _options.ReplayPageSize,
                        unacked: true,
                        cancellationToken: session.Lifetime.Token)
                    .ConfigureAwait(false);

                foreach (var entry in page.Events ?? [])
                {
                    // Skips events already acked. It also skips the rest of the page once the
                    // attempt has closed, so replayed events stop arriving after the socket drops.
                    if (entry.AckedAt is not null || attempt.Closed)
                    {
                        continue;
                    }

                    var message = new Dictionary<string, string>(
                        entry.Payload ?? new Dictionary<string, string>(),
                        StringComparer.Ordinal);

                    // Inbox payloads may lack "eid". The entry id is filled in so subscribers
                    // always get an id they can ack, and an "eid" already in the payload is kept.
                    message.TryAdd("eid", entry.Id.ToString("D"));

                    message.TryGetValue("t", out var messageType);

                    replayed++;
                    Raise(EventReceived, new RelaySocketEvent(
                        message["eid"],
                        messageType ?? entry.Kind,
                        message,
                        Encrypted: false,
                        ReceivedAt: entry.SentAt,
                        Replayed: true));
                }

                // Also stops if the cursor does not advance, so a relay returning the same
                // NextSince cannot make this loop forever.
                if (!page.HasMore || page.NextSince is null || page.NextSince == since)
                {
                    break;
                }

                since = page.NextSince;
            }

            _logger.Information("Replayed {Count} unacknowledged relay events over HTTP.", replayed);
        }
        catch (OperationCanceledException)
        {
        }
        catch (PushRelayApiException exception)
        {
            // The socket stays connected; the next connect retries the backlog.
            _logger.Warning("The relay event replay stopped after {Count} events: {Code}/{Reason}.",
                replayed, exception.Code, exception.Problem.Reason);
        }
    }

    private async Task OnEventAsync(Session session, Attempt attempt, Dictionary<string, string>? message)
    {
        if (!session.IsCurrent(attempt) || message is null)
        {
            return;
        }

        IReadOnlyDictionary<string, string> payload = message;
        var encrypted = false;

        // Only envelope-shaped messages are decrypted. Anything else is passed through as
        // plaintext with encrypted left false.
        if (RelaySocketPayloadCipher.IsEnvelope(message))
        {
            encrypted = true;
            try
            {
                var key = await ResolveKeyAsync(session, message).ConfigureAwait(false);
                payload = RelaySocketPayloadCipher.Decrypt(message, key);
            }
            catch (RelaySocketCryptoException exception)
            {
                _logger.Warning("A relay socket event could not be decrypted: {Reason}", exception.Message);
                // Undecryptable events go to EventFailed with the raw message instead of being
                // dropped silently, and are not raised as received.
                Raise(EventFailed, new RelaySocketEventFailure(exception.Message, exception, message));
                return;
            }
        }

        payload.TryGetValue("eid", out var deliveryId);
        payload.TryGetValue("t", out var type);

        Raise(EventReceived, new RelaySocketEvent(deliveryId, type, payload, encrypted,
            _timeProvider.GetUtcNow(), Replayed: false));
    }

    private Task OnByeAsync(Session session, Attempt attempt, string reason)
    {
        if (session.IsCurrent(attempt))
        {
            attempt.ByeReason = reason;
            _logger.Information("The relay is closing the socket: {Reason}.", reason);
        }

        return Task.CompletedTask;
    }

    private async Task OnClosedAsync(Session session, Attempt attempt, Exception? error)
    {
        // These fields are set before the current check because ConnectAsync reads them for a
        // superseded attempt as well, and the pending hello wait must end.
        attempt.Closed = true;
        attempt.CloseError = error;
        attempt.CloseProblem = attempt.Connection.LastProblem;

        attempt.Hello.TrySetCanceled();

        // A close caused by a stop or by replacing the attempt must not start another reconnect.
        if (session.Stopping || !session.IsCurrent(attempt))
        {
            return;
        }

        Volatile.Write(ref _lastHello, null);

        // The relay's bye reason chosen before closing decides the policy. A close without a known
        // bye counts as a lost connection.
        var reason = attempt.ByeReason switch
        {
            "revoked" => RelaySocketDisconnectReason.Revoked,
            "replaced" => RelaySocketDisconnectReason.Replaced,
            "abuse" => RelaySocketDisconnectReason.Abuse,
            "restart" => RelaySocketDisconnectReason.RelayRestarting,
            _ => RelaySocketDisconnectReason.ConnectionLost
        };

        // Revoked and abuse closes never reconnect. A replaced close reconnects only while the
        // replacement budget allows, which keeps two installs from fighting over one device
        // identity.
        var reconnect = _options.AutoReconnect
            && (reason is RelaySocketDisconnectReason.ConnectionLost or RelaySocketDisconnectReason.RelayRestarting
                || (reason == RelaySocketDisconnectReason.Replaced && TryClaimReplacedReconnect()));

        // A replaced connection drops the cached token so the reconnect
        // authenticates with a freshly fetched one.
        if (reconnect && reason == RelaySocketDisconnectReason.Replaced)
        {
            _tokens.Invalidate();
        }

        // Stops from a fresh task because StopCoreAsync waits on _lifecycle. This callback may run
        // while a lifecycle operation awaits this connection.
        if (!reconnect)
        {
            _ = Task.Run(() => StopCoreAsync(new RelaySocketDisconnection(
                reason, WillReconnect: false, attempt.ByeReason, error, attempt.CloseProblem)));
            return;
        }

        State = RelaySocketConnectionState.Reconnecting;
        _logger.Information("Relay socket closed ({Reason}); reconnecting.", reason);

        Raise(Disconnected, new RelaySocketDisconnection(reason, WillReconnect: true, attempt.ByeReason, error, attempt.CloseProblem));

        await session.ReleaseAsync(attempt).ConfigureAwait(false);

        lock (_gate)
        {
            // A reconnect loop that is still running sees this close, through its own attempt or
            // through the Reconnecting state, and retries by itself.
            if (session.ReconnectTask is { IsCompleted: false })
            {
                return;
            }

            // Only a relay restart spreads the first retry. Other causes go straight to the backoff
            // ladder.
            session.SpreadNextReconnect = reason == RelaySocketDisconnectReason.RelayRestarting;
            session.ReconnectTask = Task.Run(() => ReconnectLoopAsync(session));
        }
    }

    /// <summary>Limits how often a replaced connection may reconnect within a window.</summary>
    private bool TryClaimReplacedReconnect()
    {
        var now = _timeProvider.GetUtcNow();

        lock (_gate)
        {
            // Prunes claims outside the window. For example, with a 10 minute window and a limit
            // of 3, a fourth replacement within 10 minutes of the first is refused.
            while (_replacedReconnects.TryPeek(out var oldest) && now - oldest >= _options.ReplacedReconnectWindow)
            {
                _replacedReconnects.Dequeue();
            }

            if (_replacedReconnects.Count >= _options.MaxReplacedReconnects)
            {
                _logger.Warning("Relay socket replaced {Count} times within {Window}; another install uses this device identity, staying disconnected.",
                    _replacedReconnects.Count, _options.ReplacedReconnectWindow);
                return false;
            }

            _replacedReconnects.Enqueue(now);
            return true;
        }
    }

    private async Task ReconnectLoopAsync(Session session)
    {
        while (!session.Lifetime.IsCancellationRequested)
        {
            var delay = NextReconnectDelay(session);

            try
            {
                // The delay uses the injected TimeProvider so tests can advance time, and a stop
                // cancels the wait.
                await Task.Delay(delay, _timeProvider, session.Lifetime.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            RelaySocketStartResult result;
            try
            {
                result = await ConnectAsync(session, session.Lifetime.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            if (result.IsConnected)
            {
                // On success the loop clears its own handle. A later close then starts a new loop
                // rather than finding a finished one; a close that came first keeps this one going.
                lock (_gate)
                {
                    if (State != RelaySocketConnectionState.Reconnecting)
                    {
                        session.ReconnectTask = null;
                        return;
                    }
                }

                continue;
            }

            session.FailedAttempts++;
            // RetryAfterSeconds from the relay is honored on the next delay. A missing or
            // non-positive value clears any earlier one.
            session.RetryAfter = result.RetryAfterSeconds is > 0 and var seconds
                ? TimeSpan.FromSeconds(seconds)
                : null;

            // These outcomes cannot improve by retrying, such as a lost sign-in, a revoked device
            // or an unsupported platform or key. Everything else keeps retrying with backoff.
            var stop = result.Outcome switch
            {
                RelaySocketStartOutcome.SignInRequired => (RelaySocketDisconnectReason?)RelaySocketDisconnectReason.SignInRequired,
                RelaySocketStartOutcome.Refused when result.Problem?.Reason is "socket_platform" or "socket_key_required"
                    => RelaySocketDisconnectReason.Refused,
                RelaySocketStartOutcome.Refused when result.Problem?.Reason == "device_revoked"
                    => RelaySocketDisconnectReason.Revoked,
                RelaySocketStartOutcome.SocketKeyMissing or RelaySocketStartOutcome.SocketUnavailable
                    => RelaySocketDisconnectReason.Refused,
                _ => null
            };

            if (stop is { } reason)
            {
                // This loop is the reconnect task, so stop from a fresh one;
                // awaiting StopAsync here would wait on itself forever.
                session.ReconnectTask = null;

                _ = Task.Run(() => StopCoreAsync(new RelaySocketDisconnection(
                    reason, WillReconnect: false, null, result.Error, result.Problem)));
                return;
            }
        }
    }

    private TimeSpan NextReconnectDelay(Session session)
    {
        // A relay restart takes the whole fleet down at the same moment, so
        // the first scheduled reconnect is spread before the normal ladder
        // synchronizes the fleet around the same revival instant.
        if (session.SpreadNextReconnect && session.FailedAttempts == 0)
        {
            session.SpreadNextReconnect = false;
            var spread = Random.Shared.NextDouble() * _options.RestartSpread.TotalMilliseconds;
            return TimeSpan.FromMilliseconds(spread);
        }

        var delay = ReconnectBackoff.Delay(_options.ReconnectDelays, _options.ReconnectCeiling, session.FailedAttempts);

        // A relay Retry-After only lengthens the backoff and is capped at MaxRetryAfter. Example:
        // with backoff 5 s, Retry-After 120 s and cap 60 s, the result is 60 s before jitter.
        if (session.RetryAfter is { } retryAfter && retryAfter > delay)
        {
            delay = retryAfter > _options.MaxRetryAfter ? _options.MaxRetryAfter : retryAfter;
        }

        return ReconnectBackoff.Jitter(delay);
    }

    private async Task<byte[]> ResolveKeyAsync(Session session, IReadOnlyDictionary<string, string> envelope)
    {
        if (!envelope.TryGetValue("kid", out var kid) || string.IsNullOrEmpty(kid))
        {
            throw new RelaySocketCryptoException("The envelope names no relay key (kid).");
        }

        var deviceKey = session.DeviceKey
            ?? throw new RelaySocketCryptoException("This device has no socket key, so encrypted events cannot be read.");

        // Derived keys are cached per kid for the session, so key agreement runs once per relay
        // key rather than once per event.
        if (session.TryGetDerivedKey(kid, out var derived))
        {
            return derived;
        }

        var published = session.SocketInfo.Keys?.FirstOrDefault(k => k.Kid == kid);

        if (published is null)
        {
            // A rotated key is unknown until the document is re-read; refresh
            // at most once per interval so a crafted kid cannot hammer it.
            var now = _timeProvider.GetUtcNow();
            // LastKeyRefreshAt is stamped before the request, so a failed refresh still counts
            // against the interval.
            if (session.LastKeyRefreshAt is null || now - session.LastKeyRefreshAt.Value >= _options.WellKnownRefreshInterval)
            {
                session.LastKeyRefreshAt = now;
                try
                {
                    var wellKnown = await _relay.GetWellKnownAsync(session.Lifetime.Token).ConfigureAwait(false);
                    if (wellKnown.Socket is { } socket)
                    {
                        session.SocketInfo = socket;
                    }
                }
                catch (PushRelayApiException exception)
                {
                    _logger.Warning("The relay well-known document could not be refreshed for key {Kid}: {Code}.",
                        kid, exception.Code);
                }

                published = session.SocketInfo.Keys?.FirstOrDefault(k => k.Kid == kid);
            }

            if (published is null)
            {
                throw new RelaySocketCryptoException($"The relay key '{kid}' is not in the well-known document.");
            }
        }

        // The key is bound to the device id as well as both key pairs. It is zeroed when the
        // session's connection is disposed.
        derived = RelaySocketPayloadCipher.DeriveKey(deviceKey.Pkcs8PrivateKey, published, session.DeviceId);
        session.CacheDerivedKey(kid, derived);
        return derived;
    }

    private async Task<PushRelaySocketDeviceKey?> LoadDeviceKeyAsync(CancellationToken cancellationToken)
    {
        if (_keyStore is null)
        {
            return null;
        }

        try
        {
            return await _keyStore.GetOrCreateAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException and not OutOfMemoryException)
        {
            _logger.Warning(exception, "The relay socket key could not be loaded or created.");
            return null;
        }
    }

    private static RelaySocketStartResult Classify(Exception error, PushRelayProblem? problem, bool timedOut)
    {
        if (error is PushRelayApiException api)
        {
            return new RelaySocketStartResult(
                api.IsSignInRequired ? RelaySocketStartOutcome.SignInRequired : RelaySocketStartOutcome.Unavailable,
                api.Problem,
                Error: api);
        }

        // Hub handshake failures surface as HttpRequestException. Its status code is turned into a
        // problem so 401, 403 and 429 can be classed as refusals.
        if (problem is null && error is HttpRequestException { StatusCode: { } status })
        {
            problem = RelaySocketProblemReader.Parse(null, (int)status, null);
        }

        if (timedOut)
        {
            return new RelaySocketStartResult(RelaySocketStartOutcome.Unavailable,
                problem,
                Error: new TimeoutException("The relay socket did not connect in time.", error));
        }

        // Auth and rate-limit statuses are refusals. Any other failure counts as transient and
        // unavailable.
        return problem is { Status: 401 or 403 or 429 }
            ? new RelaySocketStartResult(RelaySocketStartOutcome.Refused, problem, Error: error)
            : new RelaySocketStartResult(RelaySocketStartOutcome.Unavailable, problem, Error: error);
    }

    private Uri ResolveHubUri(Uri relayBase, string path)
    {
        var relative = string.IsNullOrWhiteSpace(path) ? "/v1/socket" : path.Trim();
        return new Uri(relayBase, relative.TrimStart('/'));
    }

    private void Raise<T>(EventHandler<T>? handler, T args)
    {
        if (handler is null)
        {
            return;
        }

        try
        {
            // A failing subscriber is logged and swallowed, so one handler cannot break the socket
            // callbacks or lifecycle code that raise events.
            handler(this, args);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            _logger.Warning(exception, "A relay socket subscriber failed.");
        }
    }

    /// <summary>
    /// One dial and its connection. Hub callbacks update its flags, so they are volatile where
    /// ConnectAsync reads them across threads.
    /// </summary>
    private sealed class Attempt
    {
        public Attempt(IRelayHubConnection connection, TaskCompletionSource<RelaySocketHello> hello)
        {
            Connection = connection;
            Hello = hello;
        }

        public IRelayHubConnection Connection { get; }
        public TaskCompletionSource<RelaySocketHello> Hello { get; }
        public volatile bool HelloRaised;
        public volatile bool ReplayStarted;
        public volatile bool Closed;
        public string? ByeReason;
        public Exception? CloseError;
        public PushRelayProblem? CloseProblem;
    }

    /// <summary>
    /// State shared by all attempts between one start and its stop. At most one attempt is current
    /// at a time, swapped under _attemptLock.
    /// </summary>
    private sealed class Session
    {
        private readonly SemaphoreSlim _attemptLock = new(1, 1);
        private readonly Dictionary<string, byte[]> _derivedKeys = new(StringComparer.Ordinal);
        private Attempt? _attempt;

        public Session(Guid deviceId, PushRelaySocketDeviceKey? deviceKey, PushRelaySocketInfo socketInfo, Uri hubUri)
        {
            DeviceId = deviceId;
            DeviceKey = deviceKey;
            SocketInfo = socketInfo;
            HubUri = hubUri;
            Lifetime = new CancellationTokenSource();
        }

        public Guid DeviceId { get; }
        public PushRelaySocketDeviceKey? DeviceKey { get; }
        public PushRelaySocketInfo SocketInfo { get; set; }
        public Uri HubUri { get; }
        public DateTimeOffset? LastKeyRefreshAt { get; set; }
        public CancellationTokenSource Lifetime { get; }

        public volatile bool Stopping;
        public int FailedAttempts;
        public TimeSpan? RetryAfter;
        public bool SpreadNextReconnect;
        public Task? ReconnectTask;

        public IRelayHubConnection? Connection => _attempt?.Connection;

        public bool IsCurrent(Attempt attempt) => ReferenceEquals(_attempt, attempt);

        public async Task<bool> TryAdoptAsync(Attempt attempt)
        {
            await _attemptLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (Stopping)
                {
                    return false;
                }

                var previous = _attempt;
                // The new attempt is made current before the previous one is disposed, so
                // callbacks raised by that disposal fail IsCurrent and are ignored.
                _attempt = attempt;

                if (previous is not null)
                {
                    await DisposeQuietlyAsync(previous.Connection).ConfigureAwait(false);
                }

                return true;
            }
            finally
            {
                _attemptLock.Release();
            }
        }

        public async Task ReleaseAsync(Attempt attempt)
        {
            await _attemptLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // The current slot is cleared only if it still holds this attempt, and this
                // attempt's connection is disposed either way.
                if (ReferenceEquals(_attempt, attempt))
                {
                    _attempt = null;
                }
            }
            finally
            {
                _attemptLock.Release();
            }

            await DisposeQuietlyAsync(attempt.Connection).ConfigureAwait(false);
        }

        public async Task DisposeConnectionAsync()
        {
            await _attemptLock.WaitAsync().ConfigureAwait(false);
            Attempt? attempt;
            try
            {
                attempt = _attempt;
                _attempt = null;
            }
            finally
            {
                _attemptLock.Release();
            }

            if (attempt is not null)
            {
                try
                {
                    // The stop gets a 5 second limit so a hung relay cannot stall StopAsync. The
                    // connection is disposed whether or not the stop succeeds.
                    using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    await attempt.Connection.StopAsync(timeout.Token).ConfigureAwait(false);
                }
                catch (Exception exception) when (exception is not OutOfMemoryException)
                {
                }

                await DisposeQuietlyAsync(attempt.Connection).ConfigureAwait(false);
            }

            // Zeroes cached key material before dropping it, so the bytes do not linger in memory
            // until collection.
            lock (_derivedKeys)
            {
                foreach (var key in _derivedKeys.Values)
                {
                    System.Security.Cryptography.CryptographicOperations.ZeroMemory(key);
                }

                _derivedKeys.Clear();
            }
        }

        public bool TryGetDerivedKey(string kid, out byte[] key)
        {
            lock (_derivedKeys)
            {
                return _derivedKeys.TryGetValue(kid, out key!);
            }
        }

        public void CacheDerivedKey(string kid, byte[] key)
        {
            lock (_derivedKeys)
            {
                _derivedKeys[kid] = key;
            }
        }

        private static async Task DisposeQuietlyAsync(IRelayHubConnection connection)
        {
            try
            {
                await connection.DisposeAsync().ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OutOfMemoryException)
            {
                Log.Debug(exception, "A relay hub connection could not be disposed cleanly.");
            }
        }
    }
}
