namespace Seldevex.PushRelay.Socket.Transport;

/// <summary>
/// What one dial needs: the hub address, the device the socket belongs to and the source of the
/// bearer token, asked again on every dial.
/// </summary>
public sealed record RelayHubConnectionSettings(
    Uri HubUri,
    Guid DeviceId,
    Func<CancellationToken, Task<string>> AccessTokenProvider);
