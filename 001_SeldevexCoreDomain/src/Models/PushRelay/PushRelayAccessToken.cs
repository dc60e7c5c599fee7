using System;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Relay credential with expiry, base address and optional mailbox limit; a null limit carries no
/// cap value.
/// </summary>
public sealed class PushRelayAccessToken
{
	public PushRelayAccessToken(string token, DateTimeOffset expiresUtc, Uri relayBaseUri, int? mailboxLimit)
	{
		Token = token;
		ExpiresUtc = expiresUtc;
		RelayBaseUri = relayBaseUri;
		MailboxLimit = mailboxLimit;
	}

	public string Token { get; }
	public DateTimeOffset ExpiresUtc { get; }
	public Uri RelayBaseUri { get; }
	public int? MailboxLimit { get; }

	/// <summary>
	/// Omits Token and MailboxLimit, so logged text never exposes the secret token.
	/// </summary>
	public override string ToString()
		=> $"PushRelayAccessToken {{ ExpiresUtc = {ExpiresUtc:O}, RelayBaseUri = {RelayBaseUri} }}";
}
