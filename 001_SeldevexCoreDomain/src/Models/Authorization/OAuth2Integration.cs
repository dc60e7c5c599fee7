using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Accounts;

namespace Seldevex.Core.Domain.Models.Authorization;

/// The dav-specific parts of an OAuth profile: the scopes that grant calendar
/// and contacts access, the extra domains trusted to receive the token, and the
/// authorization scheme used for requests.
public sealed record OAuthDavSettings(
	string CalendarScope,
	string ContactsScope,
	IReadOnlyList<string> TrustedDomains,
	string AuthorizationScheme)
{
	/// The standard calendar and contacts OAuth scopes with no extra trusted domains.
	public static OAuthDavSettings Standard { get; } = new(
		"urn:ietf:params:oauth:scope:calendars",
		"urn:ietf:params:oauth:scope:contacts",
		[],
		BearerScheme);

	public const string BearerScheme = "Bearer";
}

/// Decides whether a dav service may use the account's OAuth token, and which
/// dav scopes to request or are still missing.
public static class DavOAuthRule
{
	/// The scope an account has to hold to use this kind.
	public static string GetRequiredScope(DavServiceKind kind, OAuthDavSettings? dav = null)
	{
		dav ??= OAuthDavSettings.Standard;
		// Any kind other than CardDav gets the calendar scope.
		if (kind == DavServiceKind.CardDav)
		{
			return dav.ContactsScope;
		}

		return dav.CalendarScope;
	}

	/// True when the incoming server signs in with OAuth2, the granted scopes
	/// contain the scope for this kind, and the dav uri is trusted.
	public static bool UsesToken(
		ImapAuthenticationMethod incomingMethod,
		IEnumerable<string>? grantedScopes,
		DavServiceKind kind,
		Uri davUri,
		string imapHost,
		string issuer,
		OAuthDavSettings? dav = null)
	{
		// Only OAuth2 incoming sign-in shares the token, and null granted scopes return false.
		if (incomingMethod != ImapAuthenticationMethod.OAuth2 || grantedScopes is null)
		{
			return false;
		}

		// This is an ordinal match, so a scope that differs only in case is not granted.
		if (!grantedScopes.Contains(GetRequiredScope(kind, dav), StringComparer.Ordinal))
		{
			return false;
		}

		return IsTrustedDavUri(davUri, imapHost, issuer, dav);
	}

	/// The text form. Returns false when the text is not an absolute
	/// uri.
	public static bool UsesToken(
		ImapAuthenticationMethod incomingMethod,
		IEnumerable<string>? grantedScopes,
		DavServiceKind kind,
		string davUrl,
		string imapHost,
		string issuer,
		OAuthDavSettings? dav = null)
	{
		// A null url trims to null, which TryCreate rejects, so the result is false.
		return Uri.TryCreate(davUrl?.Trim(), UriKind.Absolute, out Uri? url)
			&& UsesToken(incomingMethod, grantedScopes, kind, url, imapHost, issuer, dav);
	}

	/// The trust test alone. An https dav host is trusted when it shares a
	/// registrable domain with the IMAP host, one of the configured trusted
	/// domains, or the issuer.
	public static bool IsTrustedDavUri(Uri davUri, string imapHost, string issuer, OAuthDavSettings? dav = null)
	{
		// Only https dav addresses can receive the token. Http fails here whatever the host.
		if (davUri is null || davUri.Scheme != Uri.UriSchemeHttps || string.IsNullOrWhiteSpace(davUri.Host))
		{
			return false;
		}

		// An empty IMAP host is skipped rather than compared.
		if (!string.IsNullOrWhiteSpace(imapHost) && RegistrableDomain.AreSame(davUri.Host, imapHost))
		{
			return true;
		}

		// Unlike the other methods, a null dav is not replaced by Standard here. Standard has no
		// trusted domains, so the outcome is the same.
		if (dav is not null && dav.TrustedDomains.Any(domain => RegistrableDomain.AreSame(davUri.Host, domain)))
		{
			return true;
		}

		// An issuer that is not an absolute uri trusts nothing.
		return Uri.TryCreate(issuer, UriKind.Absolute, out Uri? issuerUri)
			&& RegistrableDomain.AreSame(davUri.Host, issuerUri.Host);
	}

	/// The scope for consent. supportedScopes is the issuer's advertised
	/// scopes_supported, and a dav scope is only added when it is advertised
	/// there and the mode wants it.
	public static string ComposeScopes(
		string? profileScopes,
		IReadOnlyCollection<string>? supportedScopes,
		bool calDav,
		bool cardDav,
		OAuthDavSettings? dav = null)
	{
		dav ??= OAuthDavSettings.Standard;
		// Every dav scope in the profile is dropped first, so only wanted and advertised ones come
		// back. Example: "openid urn:ietf:params:oauth:scope:calendars" with calDav false gives
		// "openid".
		var scopes = OAuthScopes.Split(profileScopes)
			.Where(scope => !IsDavScope(scope, dav))
			.ToList();

		void add(bool wanted, string scope)
		{
			// Null advertised scopes add nothing.
			if (wanted && supportedScopes?.Contains(scope, StringComparer.Ordinal) == true)
			{
				scopes.Add(scope);
			}
		}

		add(calDav, dav.CalendarScope);
		add(cardDav, dav.ContactsScope);

		// Distinct drops duplicates from the profile, and a calendar scope equal to the contacts
		// scope. The order is profile scopes, then calendar, then contacts.
		return string.Join(' ', scopes.Distinct(StringComparer.Ordinal));
	}

	/// The wanted and advertised dav scopes the user has not yet been granted.
	public static IReadOnlyList<string> GetMissingScopes(
		IEnumerable<string>? grantedScopes,
		IReadOnlyCollection<string>? supportedScopes,
		bool calDav,
		bool cardDav,
		OAuthDavSettings? dav = null)
	{
		dav ??= OAuthDavSettings.Standard;
		// With no granted scopes, every wanted and advertised dav scope is missing.
		var granted = grantedScopes?.ToHashSet(StringComparer.Ordinal) ?? new HashSet<string>(StringComparer.Ordinal);
		var missing = new List<string>();

		if (calDav && supportedScopes?.Contains(dav.CalendarScope, StringComparer.Ordinal) == true && !granted.Contains(dav.CalendarScope))
		{
			missing.Add(dav.CalendarScope);
		}

		if (cardDav && supportedScopes?.Contains(dav.ContactsScope, StringComparer.Ordinal) == true && !granted.Contains(dav.ContactsScope))
		{
			missing.Add(dav.ContactsScope);
		}

		return missing;
	}

	/// The two standard dav scopes and the configured ones, all compared
	/// ordinally.
	private static bool IsDavScope(string scope, OAuthDavSettings dav)
	{
		// The standard literals count even under custom settings, so a profile holding them loses
		// them too.
		return scope == "urn:ietf:params:oauth:scope:calendars"
			|| scope == "urn:ietf:params:oauth:scope:contacts"
			|| string.Equals(scope, dav.CalendarScope, StringComparison.Ordinal)
			|| string.Equals(scope, dav.ContactsScope, StringComparison.Ordinal);
	}
}

/// The OAuth redirect address and the callback matcher.
public static class OAuthRedirect
{
	public const string CallbackPath = "/oauth";

	public static readonly Uri CustomSchemeRedirectUri = new("seldevex://auth-complete/oauth");

	/// True for an app callback whose path is the OAuth callback path.
	public static bool IsOAuthCallback(Uri? uri)
	{
		// The path compare ignores case and a trailing slash, so "/OAUTH/" matches.
		return SeldevexAccountExternalAuth.IsCallback(uri)
			&& uri is not null
			&& string.Equals(uri.AbsolutePath.TrimEnd('/'), CallbackPath, StringComparison.OrdinalIgnoreCase);
	}
}

public sealed class OAuthSetupSession(Guid key, AccountOAuthProfile profile)
{
	public Guid Key { get; } = key;

	public AccountOAuthProfile Profile { get; } = profile;

	public bool HasRefreshToken { get; init; }
}

/// The answer to a discovery request.
public sealed class OAuthDiscoveryResult
{
	/// No profile found.
	public static OAuthDiscoveryResult NotOffered { get; } = new();

	public AccountOAuthProfile? Profile { get; init; }

	/// A profile was found, but there is no client for it.
	public bool OfferedWithoutClient { get; init; }

	/// <summary>
	/// OfferedWithoutClient does not affect this. Only a profile does.
	/// </summary>
	public bool CanSignIn => Profile is not null;

	/// What the issuer's metadata document advertises as scopes_supported.
	public IReadOnlyList<string> SupportedScopes { get; init; } = [];

	public bool RequiresIssuerConfirmation { get; init; }

	public string? IssuerHost { get; init; }
}

/// What an IMAP server reported about its authentication support.
public sealed class ImapAuthCapabilities
{
	public static ImapAuthCapabilities Unknown { get; } = new();

	/// The advertised authentication mechanisms.
	public IReadOnlyList<string> Mechanisms { get; init; } = [];

	public bool Reached { get; init; }

	public bool IsTlsVerified { get; init; }

	public bool SupportsOAuthBearer { get; init; }

	public bool SupportsXOAuth2 { get; init; }

	/// <summary>
	/// Check this before PreferredOAuthMechanism, which returns XOAuth2 even when neither mechanism
	/// is supported.
	/// </summary>
	public bool SupportsOAuth => SupportsOAuthBearer || SupportsXOAuth2;

	/// OAUTHBEARER when supported, otherwise XOAUTH2.
	public OAuthSaslMechanism PreferredOAuthMechanism =>
		SupportsOAuthBearer ? OAuthSaslMechanism.OAuthBearer : OAuthSaslMechanism.XOAuth2;
}

public static class OAuthSignInProfile
{
	/// Returns a copy of the profile whose scopes are composed for the wanted
	/// dav modes from the advertised scopes. Without advertised scopes the copy
	/// is returned unchanged.
	public static AccountOAuthProfile PrepareForModes(
		AccountOAuthProfile profile,
		IReadOnlyCollection<string> supportedScopes,
		IEnumerable<string>? registeredScopes,
		bool calDav,
		bool cardDav,
		OAuthDavSettings? dav)
	{
		// Every change below goes to prepared, and the passed profile is never assigned.
		var prepared = profile.Clone();

		// With nothing advertised, the profile's scopes stay as they are, dav scopes included.
		if (supportedScopes.Count == 0)
		{
			return prepared;
		}

		var scopes = DavOAuthRule.ComposeScopes(profile.Scopes, supportedScopes, calDav, cardDav, dav);
		// Registered scopes are the profile's own plus any passed in.
		var registered = OAuthScopes.Split(profile.Scopes).ToHashSet(StringComparer.Ordinal);
		if (registeredScopes is not null)
		{
			registered.UnionWith(registeredScopes);
		}

		// A discovered client keeps its clientId only when every scope is registered.
		if (prepared.TrustSource == OAuthTrustSource.Discovered &&
			!string.IsNullOrWhiteSpace(prepared.ClientId) &&
			OAuthScopes.Split(scopes).Any(scope => !registered.Contains(scope)))
		{
			// Example: a discovered client registered for "openid email" that now also asks for
			// the calendar scope loses its clientId.
			prepared.ClientId = string.Empty;
		}

		prepared.Scopes = scopes;
		return prepared;
	}
}

/// Reduces a host to its registrable domain, so that related hosts of one
/// owner compare as the same domain.
public static class RegistrableDomain
{
	/// Shared hosting suffixes whose subdomains belong to different owners.
	private static readonly HashSet<string> SharedSuffixes = new(StringComparer.Ordinal)
	{
		"github.io", "gitlab.io", "pages.dev", "workers.dev",
		"netlify.app", "vercel.app", "web.app", "firebaseapp.com",
		"appspot.com", "herokuapp.com", "azurewebsites.net",
		"cloudapp.net", "cloudapp.azure.com", "amazonaws.com",
		"cloudfront.net", "onrender.com", "fly.dev", "duckdns.org",
		"no-ip.org", "no-ip.biz", "ddns.net", "hopto.org", "zapto.org",
		"dyndns.org", "dynu.net", "freeddns.org",
		"synology.me", "myqnapcloud.com", "tplinkdns.com", "ts.net",
		"ngrok.io", "ngrok-free.app", "trycloudflare.com",
	};

	/// Second-level labels that name the registrar's classes rather than
	/// a delegation, checked only when the suffix is the bare country code.
	private static readonly HashSet<string> CountrySecondLevelLabels = new(StringComparer.Ordinal)
	{
		"ac", "co", "com", "edu", "gob", "go", "gov", "k12", "ltd",
		"mil", "ne", "net", "nom", "or", "org", "plc", "sch",
	};

	/// The suffix plus one more label of the host.
	public static string Get(string host)
	{
		// A trailing dot and case are dropped, so "Mail.Example.com." equals "mail.example.com". A
		// null host throws here.
		var lower = host.Trim().TrimEnd('.').ToLowerInvariant();

		// An IP address is its own registrable domain.
		if (lower.Length == 0 || System.Net.IPAddress.TryParse(lower.Trim('[', ']'), out _))
		{
			// An empty host returns empty. Brackets are trimmed only for the IP test, so an IPv6
			// host keeps them in the result.
			return lower;
		}

		var labels = lower.Split('.');
		// One or two labels are returned whole, even a bare shared suffix such as "github.io".
		if (labels.Length <= 2)
		{
			return lower;
		}

		var suffix = 1;
		foreach (var shared in SharedSuffixes)
		{
			if (lower == shared || lower.EndsWith("." + shared, StringComparison.Ordinal))
			{
				// The longest matching shared suffix wins. Example: "a.b.cloudapp.azure.com" gives
				// suffix 3 and the result "b.cloudapp.azure.com", while "alice.github.io" and
				// "bob.github.io" stay distinct.
				suffix = Math.Max(suffix, shared.Split('.').Length);
			}
		}

		// The country rule runs only when no shared suffix matched. Example: "mail.example.co.uk"
		// has "co" before the two-letter "uk", so suffix is 2 and the result is "example.co.uk".
		if (suffix == 1 && labels[^1].Length == 2 && CountrySecondLevelLabels.Contains(labels[^2]))
		{
			suffix = 2;
		}

		// Min caps take at the label count: "cloudapp.azure.com" has 3 labels, but suffix 3 plus
		// one would be 4.
		var take = Math.Min(labels.Length, suffix + 1);
		return string.Join('.', labels[^take..]);
	}

	public static bool AreSame(string leftHost, string rightHost)
	{
		return string.Equals(Get(leftHost), Get(rightHost), StringComparison.Ordinal);
	}
}
