namespace Seldevex.Core.Domain.Models.PushRelay;

public sealed record PushRelayGraphRegistration(
    string SubscriptionId,
    string ClientState,
    DateTimeOffset? ExpiresAt,
    string EmailAddress,
    string Folder = null,
    string Resource = null)
{
    /// <summary>
    /// ClientState, EmailAddress and Resource are left out of the text form; ExpiresAt prints in
    /// round-trip format.
    /// </summary>
    public override string ToString()
        => $"PushRelayGraphRegistration {{ SubscriptionId = {SubscriptionId}, ExpiresAt = {ExpiresAt:O}, Folder = {Folder} }}";
}
