namespace Seldevex.PushRelay.Socket;

/// <summary>
/// Tuning of <see cref="SeldevexRelaySocketClient"/>: dial and hello limits, the reconnect ladder
/// and the backlog replay.
/// </summary>
public sealed class SeldevexRelaySocketOptions
{
    /// <summary>How long one dial may take before it counts as failed.</summary>
    public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>How long the relay may take to greet a fresh connection.</summary>
    public TimeSpan HelloTimeout { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>Reconnect on its own after a lost connection, a relay restart or a replaced connection.</summary>
    public bool AutoReconnect { get; set; } = true;

    /// <summary>The quick first reconnect steps (see <see cref="ReconnectBackoff.Delay"/>).</summary>
    public TimeSpan[] ReconnectDelays { get; set; } =
    [
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(5),
        TimeSpan.FromSeconds(15),
        TimeSpan.FromSeconds(30),
    ];

    /// <summary>Cap on the doubling reconnect backoff.</summary>
    public TimeSpan ReconnectCeiling { get; set; } = TimeSpan.FromMinutes(15);

    /// <summary>Cap on a relay's Retry-After hint.</summary>
    public TimeSpan MaxRetryAfter { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>Window over which the first reconnect after a relay restart is spread.</summary>
    public TimeSpan RestartSpread { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>Reconnects allowed after a <c>replaced</c> bye within <see cref="ReplacedReconnectWindow"/>.</summary>
    public int MaxReplacedReconnects { get; set; } = 3;

    public TimeSpan ReplacedReconnectWindow { get; set; } = TimeSpan.FromMinutes(10);

    /// <summary>Replay the relay's unacked backlog over HTTP when the hello reports one.</summary>
    public bool ReplayUnackedOnConnect { get; set; } = true;

    /// <summary>Events asked for per backlog page.</summary>
    public int ReplayPageSize { get; set; } = 100;

    /// <summary>Least spacing of well-known re-reads for an unknown relay key id.</summary>
    public TimeSpan WellKnownRefreshInterval { get; set; } = TimeSpan.FromMinutes(1);
}
