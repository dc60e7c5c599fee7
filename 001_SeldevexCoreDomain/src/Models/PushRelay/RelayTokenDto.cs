using System;

namespace Seldevex.Core.Domain.Models.PushRelay;

public sealed record RelayTokenDto(string Token, DateTimeOffset ExpiresUtc, string RelayUrl)
{
	/// <summary>
	/// Leaves Token out so logging the reply never writes the secret.
	/// </summary>
	public override string ToString()
		=> $"RelayTokenDto {{ ExpiresUtc = {ExpiresUtc:O}, RelayUrl = {RelayUrl} }}";
}
