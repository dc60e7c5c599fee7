/*
 * Checks the static helpers in CalDavConnection that turn an account's server information into a
 * CalDAV connection. They cover the service URI with auto-discovery and its cache, the password
 * and username fallbacks, and settings that carry an OAuth bearer token. FixedAutoDiscovery
 * records which addresses were asked, and a DavEndpointCache shared across calls shows what is
 * kept between them. Two nested classes stand in for the OAuth token provider and the network.
 */
using System.Net;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Connectivity;
using Seldevex.Providers.Dav.Synchronizers;
using Seldevex.Providers.Dav.Synchronizers.CalDav;
using Xunit;

namespace Seldevex.Providers.Dav.Synchronizer.Tests;

public sealed class CalDavConnectionTests
{
    /// <summary>
    /// Builds an account around the given server information; the default address is the one the
    /// username and discovery fallbacks reach last.
    /// </summary>
    private static MailAccount Account(CustomServerInformation server, string address = "me@example.test")
        => new() { Id = Guid.NewGuid(), Name = "Account", Address = address, ServerInformation = server };

    [Fact]
    public async Task ResolveServiceUriAsync_prefers_the_configured_url_then_discovers_once_per_address()
    {
        // Answers every discovery with the same URI and records each address it was asked for.
        var discovery = new FixedAutoDiscovery(new Uri("https://dav.example.test/"));
        // The configured URL is a valid absolute URI, so it wins, and discovery must not be asked
        // even though the server address is an email.
        var configured = Account(new CustomServerInformation { CalDavServiceUrl = "https://calendar.example.test/dav/", Address = "other@example.test" });

        Assert.Equal(new Uri("https://calendar.example.test/dav/"),
            await CalDavConnection.ResolveServiceUriAsync(configured, discovery, new DavEndpointCache(), default));
        Assert.Empty(discovery.Asked);

        // Server address first; the account address differing only in case is not asked again; the answer is kept.
        var endpoints = new DavEndpointCache();
        // "not a url" cannot be used as a service URI, so resolution falls to discovery; the
        // server address is tried and answered.
        var discovered = Account(new CustomServerInformation { Address = "Me@Example.test", CalDavServiceUrl = "not a url" });
        Assert.Equal(new Uri("https://dav.example.test/"), await CalDavConnection.ResolveServiceUriAsync(discovered, discovery, endpoints, default));
        // The second call is served from the shared cache, so Asked still holds a single address.
        Assert.Equal(new Uri("https://dav.example.test/"), await CalDavConnection.ResolveServiceUriAsync(discovered, discovery, endpoints, default));
        Assert.Equal(["Me@Example.test"], discovery.Asked);
    }

    [Fact]
    public async Task ResolveServiceUriAsync_remembers_a_failed_discovery()
    {
        var discovery = new FixedAutoDiscovery(null);
        var endpoints = new DavEndpointCache();
        // "imap-login" has no '@', so the account address is the only candidate sent to discovery.
        var account = Account(new CustomServerInformation { Address = "imap-login" }, "me@example.test");

        Assert.Null(await CalDavConnection.ResolveServiceUriAsync(account, discovery, endpoints, default));
        Assert.Null(await CalDavConnection.ResolveServiceUriAsync(account, discovery, endpoints, default));
        // Only values with '@' are tried, and the failure is not retried within the retry interval.
        Assert.Equal(["me@example.test"], discovery.Asked);
    }

    /// <summary>
    /// Rows trace the fallback: a blank CalDAV password (" ") falls to the incoming one, nulls fall
    /// through to the outgoing one, and when the outgoing one is null too the result is "", so a
    /// blank incoming password counts as missing.
    /// </summary>
    [Theory]
    [InlineData("dav", "in", "out", "dav")]
    [InlineData(" ", "in", "out", "in")]
    [InlineData(null, null, "out", "out")]
    [InlineData(null, " ", null, "")]
    public void ResolvePassword_takes_the_caldav_then_incoming_then_outgoing_password(string? calDav, string? incoming, string? outgoing, string expected)
        => Assert.Equal(expected, CalDavConnection.ResolvePassword(new CustomServerInformation
        {
            CalDavPassword = calDav!, IncomingServerPassword = incoming!, OutgoingServerPassword = outgoing!
        }));

    /// <summary>
    /// Values are trimmed: " dav-user " becomes "dav-user". An empty CalDAV user falls to the
    /// trimmed server address, and when both are null the helper's default account address is used.
    /// </summary>
    [Theory]
    [InlineData(" dav-user ", "server@example.test", "dav-user")]
    [InlineData("", " server@example.test ", "server@example.test")]
    [InlineData(null, null, "me@example.test")]
    public void ResolveUsername_takes_the_caldav_user_then_server_then_account_address(string? calDavUser, string? serverAddress, string expected)
        => Assert.Equal(expected, CalDavConnection.ResolveUsername(Account(new CustomServerInformation { CalDavUsername = calDavUser!, Address = serverAddress! })));

    [Fact]
    public async Task CreateRequiredSettingsAsync_uses_a_bearer_token_for_oauth_and_refuses_missing_credentials()
    {
        // OAuth2 as the incoming authentication method selects the token path; the configured URL
        // means discovery is not needed.
        var server = new CustomServerInformation { CalDavServiceUrl = "https://dav.example.test/", IncomingAuthenticationMethod = ImapAuthenticationMethod.OAuth2 };
        var oauth = new TokenProvider("token-1");

        var settings = await CalDavConnection.CreateRequiredSettingsAsync(Account(server), new FixedAutoDiscovery(null), new DavEndpointCache(), default, oauth);

        Assert.Equal("token-1", settings.Authentication.AccessToken);
        // The provider must have been asked for a CalDAV token, not one for another DAV service.
        Assert.Equal(DavServiceKind.CalDav, oauth.Kind);

        // The client sends that token instead of basic credentials.
        var capture = new CapturingHandler();
        // CapturingHandler answers 404, and the test relies on this read not throwing on it, since
        // only the sent header matters here.
        await new CalDavClient(new HttpClient(capture)).GetEventResourceAsync(settings, "/calendars/me/a.ics");
        Assert.Equal("Bearer token-1", capture.Authorization);

        // Without OAuth2 and with no password anywhere, the password resolves to "". The call must
        // refuse with InvalidOperationException even though a token provider is supplied.
        await Assert.ThrowsAsync<InvalidOperationException>(() => CalDavConnection.CreateRequiredSettingsAsync(
            Account(new CustomServerInformation { CalDavServiceUrl = "https://dav.example.test/" }), new FixedAutoDiscovery(null), new DavEndpointCache(), default, oauth));
    }

    /// <summary>
    /// Returns a profile with the same fixed token for any account and records the service kind of
    /// the last request.
    /// </summary>
    private sealed class TokenProvider(string token) : IDavOAuthAuthenticationProvider
    {
        public DavServiceKind? Kind { get; private set; }

        public Task<DavAuthenticationProfile> TryCreateForAccountAsync(Guid accountId, CustomServerInformation serverInformation, DavServiceKind serviceKind, Uri serviceUri, CancellationToken cancellationToken = default)
        {
            Kind = serviceKind;
            return Task.FromResult(new DavAuthenticationProfile { AccessToken = token });
        }
    }

    /// <summary>
    /// Records the Authorization header of the last request and answers 404 without touching the
    /// network.
    /// </summary>
    private sealed class CapturingHandler : HttpMessageHandler
    {
        public string? Authorization { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // AuthenticationHeaderValue formats as scheme, space, parameter, for example "Bearer
            // token-1".
            Authorization = request.Headers.Authorization?.ToString();
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
        }
    }
}
