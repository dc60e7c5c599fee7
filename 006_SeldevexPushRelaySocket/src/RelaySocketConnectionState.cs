namespace Seldevex.PushRelay.Socket;

/// <summary>Where <see cref="SeldevexRelaySocketClient"/> stands; Stopped until the first start.</summary>
public enum RelaySocketConnectionState
{
    Stopped,
    Starting,
    Connecting,
    Connected,
    Reconnecting,
    Retrying,
}
