using System;
using System.Text.Json;
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.PushRelay.Socket;

/// <summary>
/// <see cref="RelaySocketClient.StartAsync"/>'s outcome. Inspect <see cref="Outcome"/> for the result.
/// </summary>
/// <param name="Outcome">Whether the socket is connected.</param>
/// <param name="Problem">The UI-safe problem for failures where the relay produced one.
/// <c>null</c> otherwise.</param>
/// <param name="Hello">The server's opening frame on success.</param>
/// <param name="Error">The underlying exception for transport failures.</param>
public sealed record RelaySocketStartResult(
    RelaySocketStartOutcome Outcome,
    PushRelayProblem? Problem = null,
    RelaySocketHello? Hello = null,
    Exception? Error = null)
{
    /// <summary>True when the socket is connected.</summary>
    public bool IsConnected => Outcome is RelaySocketStartOutcome.Connected or RelaySocketStartOutcome.AlreadyRunning;

    /// <summary>The relay's rate-limit delay from the problem, when it sent one.</summary>
    public int? RetryAfterSeconds => Problem?.RetryAfterSeconds;
}

/// <summary>
/// Why the active connection ended, as reported through <see cref="RelaySocketClient.OnDisconnected"/>.
/// </summary>
public enum RelaySocketDisconnectReason
{
    /// <summary><see cref="RelaySocketClient.StopAsync"/> was called explicitly.</summary>
    Stopped,

    /// <summary>The relay sent a <c>bye</c> close frame.</summary>
    ServerRequested,

    /// <summary>A transport error dropped the connection.</summary>
    ConnectionLost,

    /// <summary>The relay said <c>restart</c>: it is going down and comes back shortly.</summary>
    RelayRestarting,

    /// <summary>The relay said <c>replaced</c>: another connection took this device's socket.</summary>
    Replaced,

    /// <summary>The relay said <c>revoked</c>, or refused the device as revoked.</summary>
    Revoked,

    /// <summary>The relay said <c>abuse</c>.</summary>
    Abuse,

    /// <summary>The relay sign-in was lost.</summary>
    SignInRequired,

    /// <summary>The relay refused the socket for this platform or key.</summary>
    Refused,
}

/// <summary>
/// A disconnection reported through <see cref="RelaySocketClient.OnDisconnected"/>.
/// </summary>
/// <param name="Reason">What ended the connection.</param>
/// <param name="WillReconnect"><c>true</c> when the socket schedules another connection attempt on its
/// own.</param>
/// <param name="ByeReason">The relay's explanation for a <c>bye</c>, when it sent one.</param>
/// <param name="Error">The underlying exception for transport losses.</param>
/// <param name="Problem">The UI-safe problem when the relay reported one with its close frame.</param>
public sealed record RelaySocketDisconnection(
    RelaySocketDisconnectReason Reason,
    bool WillReconnect = false,
    string? ByeReason = null,
    Exception? Error = null,
    PushRelayProblem? Problem = null);
