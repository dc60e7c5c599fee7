namespace Seldevex.PushRelay.Socket;

/// <summary>The outcome of <see cref="SeldevexRelaySocketClient.StartAsync"/>.</summary>
public enum RelaySocketStartOutcome
{
    Connected,
    AlreadyRunning,
    DeviceNotRegistered,
    SignInRequired,
    SocketUnavailable,
    SocketKeyMissing,
    Refused,
    Unavailable,
}
