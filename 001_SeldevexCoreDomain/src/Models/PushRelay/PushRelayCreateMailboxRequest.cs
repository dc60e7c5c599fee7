namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Imap is required while Gmail and Graph default to null, so callers pass only the registration
/// matching Provider.
/// </summary>
public sealed record PushRelayCreateMailboxRequest(
	string Provider,
	string ClientAccountId,
	PushRelayImapCredentials Imap,
	PushRelayGmailRegistration? Gmail = null,
	PushRelayGraphRegistration? Graph = null);
