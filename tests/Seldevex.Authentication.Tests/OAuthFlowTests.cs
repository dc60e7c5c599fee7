using Microsoft.Extensions.DependencyInjection;
using Seldevex.Authentication.OAuth;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Exceptions;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Stubs;

namespace Seldevex.Authentication.Tests;

[Collection("OAuth server")]
public sealed class OAuthFlowTests(OAuthServerFixture fixture)
{
    private readonly OAuthServer _server = fixture.Server;
    private readonly OAuthProtocolClient _client = new();

    private async Task<(OAuthEndpoints Endpoints, string ClientId)> DiscoverAndRegisterAsync()
    {
        var metadata = await _client.GetMetadataAsync(_server.Issuer);
        var endpoints = _client.CreateEndpoints(_server.Issuer, metadata, OAuthTrustSource.Discovered);
        var registration = await _client.RegisterClientAsync(endpoints.RegistrationEndpoint!, "openid email", preferCustomScheme: false);
        Assert.Equal(OAuthRedirectKind.Loopback, registration.RedirectKind);
        return (endpoints, registration.ClientId);
    }

    private static Task<OAuthLoopbackReceiver.Result?> ReceiveAsync(
        OAuthEndpoints endpoints, string clientId, string urlState, string expectedState, string? issuer, string? challenge)
        => new OAuthLoopbackReceiver(new BrowserLauncher(), null!)
            .ReceiveAsync(redirect => new OAuthProtocolClient().BuildAuthorizationUri(endpoints, clientId, "openid email", null!, redirect, urlState, challenge!, "ann@example.com"),
                          expectedState, issuer, "Stand-in", null, TimeSpan.FromSeconds(20), CancellationToken.None);

    private async Task<(OAuthEndpoints Endpoints, string ClientId, OAuthTokenResult Tokens)> SignInAsync()
    {
        var (endpoints, clientId) = await DiscoverAndRegisterAsync();
        var (verifier, challenge) = Pkce.Create();
        var received = await ReceiveAsync(endpoints, clientId, "s1", "s1", _server.Issuer, challenge);
        var tokens = await _client.ExchangeCodeAsync(endpoints.TokenEndpoint, clientId, received!.Code, verifier, received.RedirectUri, null!);
        return (endpoints, clientId, tokens);
    }

    [Fact]
    public async Task SignIn_Refresh_Revoke_RunAgainstTheServer()
    {
        var (endpoints, clientId, tokens) = await SignInAsync();
        Assert.False(string.IsNullOrEmpty(tokens.AccessToken));
        Assert.True(tokens.ExpiresAtUtc > DateTimeOffset.UtcNow.AddMinutes(50));
        Assert.Equal("openid email", tokens.Scope);

        var refreshed = await _client.RefreshAsync(endpoints.TokenEndpoint, clientId, tokens.RefreshToken!, null!);
        Assert.NotEqual(tokens.AccessToken, refreshed.AccessToken);

        await _client.RevokeAsync(endpoints.RevocationEndpoint!, clientId, refreshed.RefreshToken!, "refresh_token");
        var refused = await Assert.ThrowsAsync<OAuthProtocolException>(
            () => _client.RefreshAsync(endpoints.TokenEndpoint, clientId, refreshed.RefreshToken!, null!));
        Assert.Equal("invalid_grant", refused.OAuthError);
        Assert.False(refused.IsTransient);
    }

    [Fact]
    public async Task Metadata_NamingAnotherIssuer_IsRefused()
    {
        // The same server reached as "localhost" names 127.0.0.1 as its issuer.
        var localhost = _server.Issuer.Replace("127.0.0.1", "localhost");
        var refused = await Assert.ThrowsAsync<OAuthProtocolException>(() => _client.GetMetadataAsync(localhost));
        Assert.Equal("issuer_mismatch", refused.OAuthError);
    }

    [Theory]
    [InlineData("state", OAuthSignInFailureKind.InvalidResponse)]
    [InlineData("issuer", OAuthSignInFailureKind.InvalidResponse)]
    [InlineData("error", OAuthSignInFailureKind.ProviderError)]
    public async Task Callback_NotForThisSignIn_IsRefused(string fault, OAuthSignInFailureKind expected)
    {
        var (endpoints, clientId) = await DiscoverAndRegisterAsync();
        var (_, challenge) = Pkce.Create();

        var refused = await Assert.ThrowsAsync<OAuthSignInException>(() => ReceiveAsync(
            endpoints,
            clientId,
            "s3",
            fault == "state" ? "other-state" : "s3",
            fault == "issuer" ? "https://issuer.example" : _server.Issuer,
            // Without a PKCE challenge the server answers with error=invalid_request.
            fault == "error" ? null : challenge));
        Assert.Equal(expected, refused.Kind);
    }

    [Fact]
    public async Task GoogleSignIn_ExchangesTheCodeForAnIdToken()
    {
        const string clientId = "123-abc.apps.googleusercontent.com";
        _server.AddClient(clientId, GoogleCustomSchemeRedirect.GetRedirectUri(clientId).AbsoluteUri);

        // Google's fixed addresses are routed to the stand-in, for the browser and the HttpClient.
        Uri Route(Uri uri) => uri.Host is "accounts.google.com" or "oauth2.googleapis.com"
            ? new Uri(_server.Issuer + (uri.Host == "accounts.google.com" ? OAuthServer.AuthorizePath : OAuthServer.TokenPath) + uri.Query)
            : uri;
        using var http = new HttpClient(new RoutingHandler(Route));
        var browser = new BrowserLauncher(Route);

        var idToken = await new GoogleWebSessionSignInProvider(new Broker(browser.FollowAsync), http, clientId).RequestIdTokenAsync(CancellationToken.None);
        Assert.Equal(3, idToken!.Split('.').Length);

        // A callback that does not carry this sign-in's state is refused before any exchange.
        var forged = new GoogleWebSessionSignInProvider(
            new Broker(async uri => new Uri((await browser.FollowAsync(uri)).AbsoluteUri.Replace("state=", "state=x"))), http, clientId);
        var refused = await Assert.ThrowsAsync<SeldevexAccountExternalSignInException>(() => forged.RequestIdTokenAsync(CancellationToken.None));
        Assert.Equal("SELDEVEX_EXTERNAL_SIGN_IN_FAILED", refused.Code);
    }

    [Fact]
    public async Task TokenService_RefreshesADueToken_AndKeepsIt()
    {
        var (endpoints, clientId, tokens) = await SignInAsync();
        var store = new InMemoryTokenStore();
        var key = Guid.NewGuid();
        store.Tokens[key] = new OAuthStoredToken
        {
            TokenEndpoint = endpoints.TokenEndpoint.AbsoluteUri,
            ClientId = clientId,
            AccessToken = tokens.AccessToken,
            RefreshToken = tokens.RefreshToken,
            ExpiresAtUtc = DateTimeOffset.UtcNow.AddSeconds(30),
        };
        var service = new OAuthTokenService(_client, store, () => null, () => null, () => null, true);

        var access = await service.GetAccessTokenAsync(key);
        Assert.NotEqual(tokens.AccessToken, access);
        Assert.NotEqual(tokens.RefreshToken, store.Tokens[key].RefreshToken);
        Assert.True(store.Tokens[key].ExpiresAtUtc > DateTimeOffset.UtcNow.AddMinutes(50));

        // Not due any more: the kept token is handed out as it is.
        Assert.Equal(access, await service.GetAccessTokenAsync(key));

        // A refresh token the server no longer knows is an invalid grant.
        store.Tokens[key].RefreshToken = tokens.RefreshToken;
        await Assert.ThrowsAsync<OAuthGrantInvalidException>(() => service.RefreshNowAsync(key));
        await Assert.ThrowsAsync<OAuthGrantInvalidException>(() => service.GetAccessTokenAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task TokenService_UnreachableIssuer_IsTransient()
    {
        var store = new InMemoryTokenStore();
        var key = Guid.NewGuid();
        // A port of 127.0.0.1 that nothing listens on.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        store.Tokens[key] = new OAuthStoredToken
        {
            TokenEndpoint = $"https://127.0.0.1:{port}/token",
            ClientId = "c",
            AccessToken = "old",
            RefreshToken = "r",
            ExpiresAtUtc = DateTimeOffset.UtcNow.AddMinutes(-1),
        };
        var service = new OAuthTokenService(_client, store, () => null, () => null, () => null, true);

        await Assert.ThrowsAsync<OAuthTransientException>(() => service.GetAccessTokenAsync(key));
    }

    [Fact]
    public void AddSeldevexOAuth_ResolvesItsServices()
    {
        using var provider = new ServiceCollection()
            .AddSingleton<IOAuthTokenStore, InMemoryTokenStore>()
            .AddSingleton<IKnownImapProviderCatalog, EmptyProviderCatalog>()
            .AddSeldevexOAuth()
            .BuildServiceProvider();

        Assert.IsType<OAuthProtocolClient>(provider.GetRequiredService<IOAuthProtocolClient>());
        Assert.IsType<OAuthTokenService>(provider.GetRequiredService<IOAuthTokenService>());
        Assert.IsType<OAuthIssuerDiscoveryService>(provider.GetRequiredService<IOAuthIssuerDiscoveryService>());
    }

    private sealed class Broker(Func<Uri, Task<Uri>> browse) : ISeldevexAccountBrowserAuthBroker
    {
        public Task<Uri> AuthorizeAsync(Uri authorizationUri, string callbackScheme, CancellationToken cancellationToken)
            => browse(authorizationUri);
    }

    private sealed class RoutingHandler(Func<Uri, Uri> route) : DelegatingHandler(new HttpClientHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = route(request.RequestUri!);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
