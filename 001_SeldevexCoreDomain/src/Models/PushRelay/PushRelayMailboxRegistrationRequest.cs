namespace Seldevex.Core.Domain.Models.PushRelay;

public sealed record PushRelayMailboxRegistrationRequest(
    PushRelayCreateMailboxRequest Create,
    PushRelayUpdateCredentialsRequest Update,
    string CredentialFingerprint)
{
    /// <summary>
    /// A request whose create part carries no IMAP details counts as app-managed.
    /// </summary>
    public bool IsAppManaged => Create.Imap is null;

    /// <summary>
    /// ToString lists only the provider and client account id, so logging a request never prints
    /// the update credentials or the fingerprint.
    /// </summary>
    public override string ToString()
        => $"PushRelayMailboxRegistrationRequest {{ Provider = {Create.Provider}, ClientAccountId = {Create.ClientAccountId} }}";
}
