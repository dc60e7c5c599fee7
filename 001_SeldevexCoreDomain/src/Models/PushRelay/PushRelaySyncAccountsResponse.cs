namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Removed counts dropped entries; Mailboxes lists what remains registered.
/// </summary>
public sealed record PushRelaySyncAccountsResponse(int Removed, List<PushRelayMailbox> Mailboxes);
