/*
 * Represents the outcome of an embedded browser sign-in as a status plus the redirect address
 * reached on success, and tells whether a navigated address is that redirect.
 */
using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Authentication;

public sealed record EmbeddedBrowserAuthResult(
	EmbeddedBrowserAuthStatus Status,
	Uri? RedirectUri)
{
	public static EmbeddedBrowserAuthResult Success(Uri redirectUri) =>
		new(EmbeddedBrowserAuthStatus.Success, redirectUri);

	public static EmbeddedBrowserAuthResult Canceled { get; } =
		new(EmbeddedBrowserAuthStatus.Canceled, null);

	public static EmbeddedBrowserAuthResult Failed { get; } =
		new(EmbeddedBrowserAuthStatus.Failed, null);

	public static bool IsRedirect(string? candidate, Uri redirectUri)
	{
		ArgumentNullException.ThrowIfNull(redirectUri);

		return !string.IsNullOrEmpty(candidate) &&
			Uri.TryCreate(candidate, UriKind.Absolute, out var candidateUri) &&
			Uri.Compare(
				candidateUri,
				redirectUri,
				UriComponents.Scheme | UriComponents.Host | UriComponents.Port | UriComponents.Path,
				UriFormat.Unescaped,
				StringComparison.OrdinalIgnoreCase) == 0;
	}
}
