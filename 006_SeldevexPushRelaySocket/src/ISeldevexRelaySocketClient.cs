/*
 * Declares the relay socket client a coordinator drives: it reports connection state, signals
 * connect, disconnect and each received or failed event, starts and stops, and acknowledges events
 * by id, returning an int.
 */
namespace Seldevex.PushRelay.Socket;

/// <summary>The device's relay socket, as <see cref="RelaySocketCoordinator"/> drives it.</summary>
public interface ISeldevexRelaySocketClient
{
    bool IsConnected { get; }

    RelaySocketConnectionState State { get; }

    event EventHandler<RelaySocketHello>? Connected;
    event EventHandler<RelaySocketEvent>? EventReceived;
    event EventHandler<RelaySocketEventFailure>? EventFailed;
    event EventHandler<RelaySocketDisconnection>? Disconnected;

    Task<RelaySocketStartResult> StartAsync(CancellationToken cancellationToken = default);

    Task StopAsync();

    Task<int> AckAsync(IReadOnlyCollection<string> eventIds, CancellationToken cancellationToken = default);
}
