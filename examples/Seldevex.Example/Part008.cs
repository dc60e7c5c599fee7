using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Seldevex.Authentication.OAuth;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Platform;
using Seldevex.Stubs;

namespace Seldevex.Example;

/// <summary>
/// 008: the OAuth services as AddSeldevexOAuth registers them, against the stand-in authorization
/// server: the issuer discovery of a mail host, then one sign-in (registration, loopback redirect
/// that a small "browser" follows, code exchange) and a refresh of the stored grant.
/// </summary>
internal static class Part008
{
    public static async Task RunAsync()
    {
        // The discovery probes https://host/ on the default port, so the server listens on 443
        // (which takes root). Its self-signed certificate is trusted through the user's root
        // store while it runs.
        await using var server = await OAuthServer.StartAsync(port: 443);
        server.TrustForCurrentUser();

        var store = new Store();
        using var provider = new ServiceCollection()
            .AddSingleton<IOAuthTokenStore>(store)
            .AddSingleton<IKnownImapProviderCatalog, Catalog>()
            .AddSingleton<IExternalLauncher, Browser>()
            .AddSeldevexOAuth()
            .BuildServiceProvider();

        var found = await provider.GetRequiredService<IOAuthIssuerDiscoveryService>().DiscoverAsync("localhost");
        Console.WriteLine($"008 discovery for localhost: issuer {found.Profile!.Issuer}, scopes '{string.Join(' ', found.SupportedScopes)}', " +
                          $"confirm issuer host: {(found.RequiresIssuerConfirmation ? found.IssuerHost : "no")}");

        var tokens = provider.GetRequiredService<IOAuthTokenService>();
        found.Profile.Scopes = "openid email";
        var session = await tokens.SignInAsync(found.Profile);
        Console.WriteLine($"008 signed in: client {session.Profile.ClientId}, key {session.Key}, refresh token kept: {session.HasRefreshToken}");

        var access = await tokens.GetAccessTokenAsync(session.Key);
        var refreshed = await tokens.RefreshNowAsync(session.Key);
        Console.WriteLine($"008 access token {access[..8]}..., refreshed {refreshed[..8]}..., expires {store.Tokens[session.Key].ExpiresAtUtc:O}");
    }

    /// <summary>
    /// Opens the URI as a browser would: returns at once and follows the redirects in the background.
    /// </summary>
    private sealed class Browser : IExternalLauncher
    {
        public Task<PlatformOperationResult> LaunchUriAsync(Uri uri, CancellationToken cancellationToken = default)
        {
            _ = Task.Run(async () =>
            {
                using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                for (var hop = 0; hop < 5; hop++)
                {
                    using var response = await http.GetAsync(uri);
                    if (response.Headers.Location is not { } location) return;
                    uri = new Uri(uri, location);
                }
            });
            return Task.FromResult(new PlatformOperationResult(PlatformOperationStatus.Success));
        }
    }

    private sealed class Store : IOAuthTokenStore
    {
        public ConcurrentDictionary<Guid, OAuthStoredToken> Tokens { get; } = new();

        public Task<OAuthStoredToken?> LoadAsync(Guid key, CancellationToken cancellationToken = default)
            => Task.FromResult(Tokens.TryGetValue(key, out var token) ? token : null);

        public Task SaveAsync(Guid key, OAuthStoredToken token, CancellationToken cancellationToken = default)
        {
            Tokens[key] = token;
            return Task.CompletedTask;
        }
    }

    private sealed class Catalog : IKnownImapProviderCatalog;
}
