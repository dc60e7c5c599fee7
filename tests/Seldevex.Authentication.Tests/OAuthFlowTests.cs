/*
 * Runs the OAuth sign-in, refresh, revocation and discovery services against a live local OAuth
 * server that all tests share through the "OAuth server" collection fixture. Services are built as
 * the application wires them through AddSeldevexOAuth, over an in-memory token store the tests can
 * read and edit. The platform part decides the sign-in path: an external launcher for loopback
 * redirects, or a broker for custom-scheme callbacks, which tests can rewrite to feed bad
 * callbacks. Some tests call the protocol client or the Google sign-in provider directly.
 */
using Microsoft.Extensions.DependencyInjection;
using Seldevex.Authentication.OAuth;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Authorization;
using Seldevex.Stubs;

namespace Seldevex.Authentication.Tests;

[Collection("OAuth server")]
public sealed class OAuthFlowTests(OAuthServerFixture fixture)
{
    /// <summary>
    /// The server is shared by the whole collection, so its issuer and registered clients are
    /// common to all tests.
    /// </summary>
    private readonly OAuthServer _server = fixture.Server;
    /// <summary>
    /// Used directly for revocation and metadata, apart from the services the container builds.
    /// </summary>
    private readonly OAuthProtocolClient _client = new();

    /// <summary>
    /// A new profile on each access, so no test sees changes another test made. It carries no
    /// client id; sign-in fills one in.
    /// </summary>
    private AccountOAuthProfile Profile => new() { Issuer = _server.Issuer, Scopes = "openid email", TrustSource = OAuthTrustSource.Discovered };

    /// <summary>The services as the application registers them, with the platform's parts added.</summary>
    private static ServiceProvider Services(InMemoryTokenStore store, Action<IServiceCollection> platform)
    {
        // The store is registered as a singleton instance, so the token the service saves is the
        // one the test inspects.
        var services = new ServiceCollection()
            .AddSingleton<IOAuthTokenStore>(store)
            .AddSingleton<IKnownImapProviderCatalog, EmptyProviderCatalog>();
        // The platform registrations are added before AddSeldevexOAuth is called.
        platform(services);
        return services.AddSeldevexOAuth().BuildServiceProvider();
    }

    /// <summary>A platform without loopback redirects, whose browser sign-in goes through the broker.</summary>
    private static Action<IServiceCollection> CustomScheme(Func<Uri, Uri> tamper) => services => services
        .AddSingleton<IPlatformCapabilities>(new Capabilities())
        .AddSingleton<IOAuthBrowserBroker>(new Broker(async uri => tamper(await new BrowserLauncher().FollowAsync(uri))));

    [Fact]
    public async Task SignIn_Loopback_ThenRefresh_AndRevoke_RunAgainstTheServer()
    {
        var store = new InMemoryTokenStore();
        // With an IExternalLauncher and no broker, sign-in goes through a loopback redirect that
        // BrowserLauncher follows in the background.
        using var provider = Services(store, services => services.AddSingleton<IExternalLauncher>(new BrowserLauncher()));
        var service = provider.GetRequiredService<IOAuthTokenService>();

        var session = await service.SignInAsync(Profile);

        Assert.True(session.HasRefreshToken);
        Assert.False(string.IsNullOrEmpty(session.Profile.ClientId));
        var stored = store.Tokens[session.Key];
        Assert.Equal("openid email", stored.Scope);
        // A fresh token is handed out as it is; a due one is refreshed and the rotation kept.
        Assert.Equal(stored.AccessToken, await service.GetAccessTokenAsync(session.Key));
        var (access, refresh) = (stored.AccessToken, stored.RefreshToken);
        // The expiry is moved to 30 seconds from now. The token is then due, so the next call
        // refreshes it: a new access token, a rotated refresh token, and an expiry more than 50
        // minutes ahead.
        stored.ExpiresAtUtc = DateTimeOffset.UtcNow.AddSeconds(30);
        Assert.NotEqual(access, await service.GetAccessTokenAsync(session.Key));
        Assert.NotEqual(refresh, store.Tokens[session.Key].RefreshToken);
        Assert.True(store.Tokens[session.Key].ExpiresAtUtc > DateTimeOffset.UtcNow.AddMinutes(50));

        // Revoking the refresh token at the server makes the next refresh fail as an invalid
        // grant. An unknown key fails the same way.
        await _client.RevokeAsync(new Uri(session.Profile.RevocationEndpoint), session.Profile.ClientId, store.Tokens[session.Key].RefreshToken!, "refresh_token");
        await Assert.ThrowsAsync<OAuthGrantInvalidException>(() => service.RefreshNowAsync(session.Key));
        await Assert.ThrowsAsync<OAuthGrantInvalidException>(() => service.GetAccessTokenAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task SignIn_WithoutLoopback_TakesTheCodeFromTheBrokersCallback()
    {
        var store = new InMemoryTokenStore();
        // The callback passes through unchanged, so the broker path alone has to complete the
        // sign-in and store a token under the profile's client id.
        using var provider = Services(store, CustomScheme(callback => callback));

        var session = await provider.GetRequiredService<IOAuthTokenService>().SignInAsync(Profile);

        Assert.Equal(session.Profile.ClientId, store.Tokens[session.Key].ClientId);
        Assert.False(string.IsNullOrEmpty(store.Tokens[session.Key].AccessToken));
    }

    /// <summary>
    /// Each case rewrites the callback. Changing state breaks the match with this sign-in. For iss,
    /// "iss=X" becomes "iss=https%3A%2F%2Fissuer.example&amp;was=X", so a different issuer is
    /// claimed and the real value moves to an unused parameter. Inserting error=access_denied
    /// before the code makes it a provider error.
    /// </summary>
    [Theory]
    [InlineData("state=", "state=x", OAuthSignInFailureKind.InvalidResponse)]
    [InlineData("iss=", "iss=https%3A%2F%2Fissuer.example&was=", OAuthSignInFailureKind.InvalidResponse)]
    [InlineData("code=", "error=access_denied&code=", OAuthSignInFailureKind.ProviderError)]
    public async Task SignIn_CallbackNotForThisSignIn_IsRefused(string part, string replacement, OAuthSignInFailureKind expected)
    {
        using var provider = Services(new InMemoryTokenStore(), CustomScheme(callback => new Uri(callback.AbsoluteUri.Replace(part, replacement))));

        var refused = await Assert.ThrowsAsync<OAuthSignInException>(() => provider.GetRequiredService<IOAuthTokenService>().SignInAsync(Profile));
        Assert.Equal(expected, refused.Kind);
    }

    [Fact]
    public async Task Discovery_FindsTheIssuerOfAMailHost_OrNothing()
    {
        using var provider = Services(new InMemoryTokenStore(), _ => { });
        var discovery = provider.GetRequiredService<IOAuthIssuerDiscoveryService>();

        // The fixture's server listens on port 443, so probing the host "localhost" finds it.
        var found = await discovery.DiscoverAsync("localhost");

        Assert.Equal(_server.Issuer, found.Profile!.Issuer);
        Assert.Equal(OAuthTrustSource.Discovered, found.Profile.TrustSource);
        Assert.Contains("openid", found.SupportedScopes);
        Assert.False(found.OfferedWithoutClient);
        // The issuer 127.0.0.1 is not of localhost's registrable domain.
        Assert.True(found.RequiresIssuerConfirmation);
        Assert.Equal("127.0.0.1", found.IssuerHost);

        // A string that is not a host yields the shared NotOffered instance itself, not an equal
        // copy.
        Assert.Same(OAuthDiscoveryResult.NotOffered, await discovery.DiscoverAsync("not a host"));
    }

    [Fact]
    public async Task Metadata_NamingAnotherIssuer_IsRefused()
    {
        // The same server reached as "localhost" names 127.0.0.1 as its issuer.
        var localhost = _server.Issuer.Replace("127.0.0.1", "localhost");
        var refused = await Assert.ThrowsAsync<OAuthProtocolException>(() => _client.GetMetadataAsync(localhost));
        Assert.Equal("issuer_mismatch", refused.OAuthError);
    }

    [Fact]
    public async Task GoogleSignIn_ExchangesTheCodeForAnIdToken()
    {
        const string clientId = "123-abc.apps.googleusercontent.com";
        // The redirect URI that GoogleCustomSchemeRedirect derives for this client id is
        // registered with the local server, so the code exchange accepts it.
        _server.AddClient(clientId, GoogleCustomSchemeRedirect.GetRedirectUri(clientId).AbsoluteUri);

        // Google's fixed addresses are routed to the stand-in, for the browser and the HttpClient.
        Uri Route(Uri uri) => uri.Host is "accounts.google.com" or "oauth2.googleapis.com"
            ? new Uri(_server.Issuer + (uri.Host == "accounts.google.com" ? OAuthServer.AuthorizePath : OAuthServer.TokenPath) + uri.Query)
            : uri;
        // The HttpClient and the browser both use Route: the HttpClient rewrites the token
        // request, and the browser rewrites the authorize hop.
        using var http = new HttpClient(new RoutingHandler(Route));
        var browser = new BrowserLauncher(Route);

        var idToken = await new GoogleWebSessionSignInProvider(new Broker(browser.FollowAsync), http, clientId).RequestIdTokenAsync(CancellationToken.None);
        // The id token has the three dot-separated parts of a JWT: header, payload and signature.
        Assert.Equal(3, idToken!.Split('.').Length);

        // A callback that does not carry this sign-in's state is refused before any exchange.
        var forged = new GoogleWebSessionSignInProvider(
            new Broker(async uri => new Uri((await browser.FollowAsync(uri)).AbsoluteUri.Replace("state=", "state=x"))), http, clientId);
        // A callback with an altered state fails with the external sign-in code, before any token
        // request is made.
        var refused = await Assert.ThrowsAsync<SeldevexAccountExternalSignInException>(() => forged.RequestIdTokenAsync(CancellationToken.None));
        Assert.Equal("SELDEVEX_EXTERNAL_SIGN_IN_FAILED", refused.Code);
    }

    [Fact]
    public async Task TokenService_UnreachableIssuer_IsTransient()
    {
        var store = new InMemoryTokenStore();
        var key = Guid.NewGuid();
        // A port of 127.0.0.1 that nothing listens on.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        // Binding to port 0 lets the system choose a free port. Stopping the listener frees it, so
        // the connection below is refused.
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The token expired a minute ago, so GetAccessTokenAsync has to refresh it against the
        // endpoint that cannot be reached.
        store.Tokens[key] = new OAuthStoredToken
        {
            TokenEndpoint = $"https://127.0.0.1:{port}/token",
            ClientId = "c",
            AccessToken = "old",
            RefreshToken = "r",
            ExpiresAtUtc = DateTimeOffset.UtcNow.AddMinutes(-1),
        };
        // Built directly rather than through the container, so only the protocol client and the
        // store are involved.
        var service = new OAuthTokenService(_client, store, () => null, () => null, () => null, true);

        // A connection failure surfaces as transient, unlike the invalid-grant failure after
        // revocation.
        await Assert.ThrowsAsync<OAuthTransientException>(() => service.GetAccessTokenAsync(key));
    }

    /// <summary>
    /// Ignores the callback scheme and returns whatever URI the browse function ends on as the
    /// callback. This is where the tests rewrite it.
    /// </summary>
    private sealed class Broker(Func<Uri, Task<Uri>> browse) : IOAuthBrowserBroker
    {
        public Task<Uri> AuthorizeAsync(Uri authorizationUri, string callbackScheme, CancellationToken cancellationToken)
            => browse(authorizationUri);
    }

    /// <summary>
    /// With OAuthLoopbackRedirect false, sign-in in these tests goes through the registered broker.
    /// </summary>
    private sealed class Capabilities : IPlatformCapabilities
    {
        public bool PushRelay => false;
        public bool OAuthLoopbackRedirect => false;
    }

    /// <summary>
    /// Rewrites each request's URI before sending, so calls to fixed external hosts reach the local
    /// server.
    /// </summary>
    private sealed class RoutingHandler(Func<Uri, Uri> route) : DelegatingHandler(new HttpClientHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = route(request.RequestUri!);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
