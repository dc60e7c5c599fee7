namespace Seldevex.PushRelay.Socket;

/// <summary>Runs the relay socket while relay push is selected and the device is registered.</summary>
public interface IRelaySocketCoordinator
{
    Task StartAsync(CancellationToken cancellationToken = default);

    Task StopAsync();
}
