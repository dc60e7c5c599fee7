namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Imap is nullable here, unlike the create request, so an update may carry no IMAP credentials.
/// </summary>
public sealed record PushRelayUpdateCredentialsRequest(PushRelayImapCredentials? Imap);
