using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seldevex.PushRelay.Socket;

/// <summary>
/// Wire shape of the relay socket's <c>hello</c> frame: the first frame the server sends on a
/// fresh connection.
/// </summary>
/// <param name="ServerTime">The server's clock when it accepted the connection.</param>
/// <param name="UnackedEvents">Events the server still holds and may replay after reconnect.</param>
/// <param name="RetentionHours">Unacked events older than this are pruned.</param>
public sealed record RelaySocketHello(
    [property: JsonPropertyName("serverTime")] DateTimeOffset ServerTime,
    [property: JsonPropertyName("unackedEvents")] int UnackedEvents,
    [property: JsonPropertyName("retentionHours")] int RetentionHours);

/// <summary>
/// A push generation reminder the relay delivered over the live socket, as handed to
/// <see cref="RelaySocketOptions.HandleEventAsync"/>.
///
/// Handlers must persist the event locally before returning: an acked event is deleted on the server.
/// Throwing keeps the event unacked for replay.
/// </summary>
/// <param name="EventId">The relay's event id. Always ack with this exact value.</param>
/// <param name="Kind">Push generation event kind, e.g. <c>pg.message-added.v1</c>.</param>
/// <param name="Payload">The event's payload fields.</param>
/// <param name="Encrypted"><c>true</c> when the event arrived end-to-end sealed; <c>false</c> on the
/// transport-legacy path.</param>
/// <param name="ReceivedAt">When the socket received the frame.</param>
/// <param name="Replayed"><c>true</c> when the relay re-sent the event after a reconnect gap. Every
/// handler must be idempotent.</param>
public sealed record RelaySocketEvent(
    string EventId,
    string Kind,
    IReadOnlyDictionary<string, string> Payload,
    bool Encrypted,
    DateTimeOffset ReceivedAt,
    bool Replayed = false)
{
    /// <summary>The client account id carried in the payload's <c>cid</c> entry, or <c>null</c> when the
    /// payload has none.</summary>
    public string? ClientAccountId
        => Payload.TryGetValue("cid", out var cid) ? cid : null;
}

/// <summary>
/// An event handler that threw, reported through <see cref="RelaySocketOptions.OnEventFailed"/> so it is
/// never swallowed. Because the handler threw, the socket did not ack the event.
/// </summary>
/// <param name="Reason">Description of the failure.</param>
/// <param name="Error">The handler's exception.</param>
/// <param name="Message">The event's payload as the relay delivered it.</param>
public sealed record RelaySocketEventFailure(
    string Reason,
    Exception Error,
    IReadOnlyDictionary<string, string> Message);
