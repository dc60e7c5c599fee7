namespace Seldevex.PushRelay.Socket.Transport;

public interface IRelayHubConnectionFactory
{
    IRelayHubConnection Create(RelayHubConnectionSettings settings);
}
