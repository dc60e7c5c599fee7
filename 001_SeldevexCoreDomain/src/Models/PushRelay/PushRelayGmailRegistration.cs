namespace Seldevex.Core.Domain.Models.PushRelay;

public sealed record PushRelayGmailRegistration(
    string IdToken,
    DateTimeOffset? WatchExpiresAt)
{
    /// <summary>
    /// IdToken is left out of the text form so it stays out of logs.
    /// </summary>
    public override string ToString()
        => $"PushRelayGmailRegistration {{ WatchExpiresAt = {WatchExpiresAt:O} }}";
}
