/*
 * Checks the rules that guard OAuth use beyond the mail connection. The tests cover reducing hosts
 * to a registrable domain, deciding whether the token may be sent to a CalDAV or CardDAV server,
 * composing and diffing DAV scopes, preparing a sign-in profile for new modes, and recognising
 * redirect URIs. The two scope constants act both as granted scopes and as the scopes a provider
 * advertises.
 */
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Authentication;
using Seldevex.Core.Domain.Models.Authorization;
using Xunit;

namespace Seldevex.Core.Domain.Tests;

public class AuthorizationTests
{
    private const string Calendars = "urn:ietf:params:oauth:scope:calendars";
    private const string Contacts = "urn:ietf:params:oauth:scope:contacts";

    /// <summary>
    /// Hosts are lowercased and lose a trailing dot. A two-label country suffix counts as the
    /// suffix, and shared-hosting suffixes are treated as public so the user's own label is kept. A
    /// bare suffix returns itself and an IP address comes back unchanged.
    /// </summary>
    [Theory]
    [InlineData("mail.example.co.uk", "example.co.uk")]
    [InlineData("Mail.Example.com.", "example.com")]
    [InlineData("alice.github.io", "alice.github.io")]
    [InlineData("a.b.cloudapp.azure.com", "b.cloudapp.azure.com")]
    [InlineData("github.io", "github.io")]
    [InlineData("10.0.0.1", "10.0.0.1")]
    public void Registrable_domain_keeps_shared_and_country_suffixes_apart(string host, string expected)
        => Assert.Equal(expected, RegistrableDomain.Get(host));

    [Fact]
    public void Dav_token_is_shared_only_over_https_with_oauth_the_scope_and_a_trusted_host()
    {
        // Only the calendars scope is granted, so CardDAV cannot qualify in any of the cases
        // below.
        string[] granted = ["openid", Calendars];

        // The DAV host shares its registrable domain with the IMAP host, which is enough even
        // though the authority is on another domain.
        Assert.True(DavOAuthRule.UsesToken(ImapAuthenticationMethod.OAuth2, granted, DavServiceKind.CalDav, "https://dav.example.com/cal/", "imap.example.com", "https://login.other.org"));
        // With an empty IMAP host, a DAV host on the authority's registrable domain qualifies
        // instead.
        Assert.True(DavOAuthRule.UsesToken(ImapAuthenticationMethod.OAuth2, granted, DavServiceKind.CalDav, "https://dav.other.org/", "", "https://login.other.org"));
        // Plain http is refused even when every host matches.
        Assert.False(DavOAuthRule.UsesToken(ImapAuthenticationMethod.OAuth2, granted, DavServiceKind.CalDav, "http://dav.example.com/", "imap.example.com", "https://login.example.com"));
        Assert.False(DavOAuthRule.UsesToken(ImapAuthenticationMethod.OAuth2, granted, DavServiceKind.CardDav, "https://dav.example.com/", "imap.example.com", "https://login.example.com"));
        // Password authentication never shares the token, whatever the scopes and hosts.
        Assert.False(DavOAuthRule.UsesToken(ImapAuthenticationMethod.NormalPassword, granted, DavServiceKind.CalDav, "https://dav.example.com/", "imap.example.com", "https://login.example.com"));
        // A DAV host matching neither the IMAP host nor the authority is refused, and an
        // unparseable authority cannot rescue it; a null URI is refused as well.
        Assert.False(DavOAuthRule.UsesToken(ImapAuthenticationMethod.OAuth2, granted, DavServiceKind.CalDav, "https://dav.evil.net/", "imap.example.com", "not a uri"));
        Assert.False(DavOAuthRule.UsesToken(ImapAuthenticationMethod.OAuth2, granted, DavServiceKind.CalDav, (string)null!, "imap.example.com", "https://login.example.com"));

        // Extra trusted domains admit their subdomains even when they match neither the IMAP host
        // nor the authority.
        var custom = OAuthDavSettings.Standard with { TrustedDomains = ["dav-host.net"] };
        Assert.True(DavOAuthRule.IsTrustedDavUri(new Uri("https://x.dav-host.net/"), "imap.example.com", "https://login.example.com", custom));
    }

    [Fact]
    public void Scopes_drop_unwanted_dav_scopes_and_add_only_advertised_ones()
    {
        // The calendars scope is removed because CalDAV is off, and contacts is added because it
        // is both advertised and wanted.
        Assert.Equal($"openid {Contacts}", DavOAuthRule.ComposeScopes($"openid {Calendars}", [Calendars, Contacts], calDav: false, cardDav: true));
        // With nothing advertised, no DAV scope is added even when both modes are on.
        Assert.Equal("openid", DavOAuthRule.ComposeScopes("openid", null, calDav: true, cardDav: true));
        // Missing scopes are those that are wanted, advertised and not yet granted.
        Assert.Equal([Calendars], DavOAuthRule.GetMissingScopes(["openid", Contacts], [Calendars, Contacts], calDav: true, cardDav: true));
        // Calendars is not advertised and contacts is not wanted, so nothing is missing even with
        // no grants at all.
        Assert.Empty(DavOAuthRule.GetMissingScopes(null, [Contacts], calDav: true, cardDav: false));
    }

    [Fact]
    public void Preparing_a_profile_for_calendar_drops_a_discovered_client_not_registered_for_the_new_scope()
    {
        var discovered = new AccountOAuthProfile { ClientId = "client", Scopes = "openid email", TrustSource = OAuthTrustSource.Discovered };

        // The calendars scope is advertised, and the third argument is null, so the scope is not
        // listed there.
        var prepared = OAuthSignInProfile.PrepareForModes(discovered, [Calendars], null, calDav: true, cardDav: false, dav: null);

        Assert.Equal($"openid email {Calendars}", prepared.Scopes);
        // The discovered client loses its id because it cannot be assumed valid for the added
        // scope; the next two lines show that the input profile is left unchanged.
        Assert.Equal(string.Empty, prepared.ClientId);
        Assert.Equal("client", discovered.ClientId);
        Assert.Equal("openid email", discovered.Scopes);

        // Once the third argument also lists the calendars scope, or the profile is Imported
        // instead of Discovered, the client id is kept.
        Assert.Equal("client", OAuthSignInProfile.PrepareForModes(discovered, [Calendars], [Calendars], true, false, null).ClientId);
        Assert.Equal("client", OAuthSignInProfile.PrepareForModes(new AccountOAuthProfile { ClientId = "client", Scopes = "openid", TrustSource = OAuthTrustSource.Imported }, [Calendars], null, true, false, null).ClientId);
        // With nothing advertised, no scope is added and the scopes stay as they were.
        Assert.Equal("openid email", OAuthSignInProfile.PrepareForModes(discovered, [], null, true, true, null).Scopes);
    }

    /// <summary>
    /// Scheme, host and path are compared case-insensitively, and a trailing slash or query is
    /// allowed; any other path, host or scheme fails, and so does null.
    /// </summary>
    [Theory]
    [InlineData("seldevex://auth-complete/oauth", true)]
    [InlineData("SELDEVEX://Auth-Complete/OAUTH/?code=1", true)]
    [InlineData("seldevex://auth-complete/other", false)]
    [InlineData("seldevex://elsewhere/oauth", false)]
    [InlineData("https://auth-complete/oauth", false)]
    [InlineData(null, false)]
    public void Oauth_callback_is_the_app_scheme_with_the_oauth_path(string? uri, bool expected)
        => Assert.Equal(expected, OAuthRedirect.IsOAuthCallback(uri is null ? null : new Uri(uri)));

    /// <summary>
    /// The match covers scheme, host, port and path without regard to case and ignores the query;
    /// another port or a relative candidate fails.
    /// </summary>
    [Theory]
    [InlineData("http://127.0.0.1:5000/cb?code=abc", true)]
    [InlineData("HTTP://127.0.0.1:5000/CB", true)]
    [InlineData("http://127.0.0.1:5001/cb?code=abc", false)]
    [InlineData("/cb?code=abc", false)]
    [InlineData(null, false)]
    public void Embedded_browser_recognises_its_redirect(string? candidate, bool expected)
        => Assert.Equal(expected, EmbeddedBrowserAuthResult.IsRedirect(candidate, new Uri("http://127.0.0.1:5000/cb")));
}
