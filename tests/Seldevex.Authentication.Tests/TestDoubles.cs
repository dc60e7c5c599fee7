using System.Collections.Concurrent;
using Seldevex.Authentication.OAuth;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Platform;
using Seldevex.Stubs;

namespace Seldevex.Authentication.Tests;

/// <summary>
/// One stand-in server for all tests, trusted through the current user's root store. It listens
/// on 443, where the issuer discovery probes a mail host, so the tests run as root (as CI does).
/// </summary>
public sealed class OAuthServerFixture : IAsyncLifetime
{
    public OAuthServer Server { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Server = await OAuthServer.StartAsync(port: 443);
        Server.TrustForCurrentUser();
    }

    public async Task DisposeAsync() => await Server.DisposeAsync();
}

[CollectionDefinition("OAuth server")]
public sealed class OAuthServerCollection : ICollectionFixture<OAuthServerFixture>;

/// <summary>
/// Opens the URI as a browser would: follows redirects (to other hosts too) in the background
/// and returns at once, like a launched browser.
/// </summary>
internal sealed class BrowserLauncher(Func<Uri, Uri>? rewrite = null) : IExternalLauncher
{
    public Task<PlatformOperationResult> LaunchUriAsync(Uri uri, CancellationToken cancellationToken = default)
    {
        _ = Task.Run(() => FollowAsync(uri));
        return Task.FromResult(new PlatformOperationResult(PlatformOperationStatus.Success));
    }

    /// <summary>Follows redirects until a page or a non-HTTP address; returns the last address.</summary>
    public async Task<Uri> FollowAsync(Uri uri)
    {
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        for (var hop = 0; hop < 5; hop++)
        {
            uri = rewrite?.Invoke(uri) ?? uri;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return uri;

            try
            {
                using var response = await http.GetAsync(uri);
                if (response.Headers.Location is not { } location)
                    return uri;
                uri = new Uri(uri, location);
            }
            catch (HttpRequestException)
            {
                return uri;
            }
        }

        return uri;
    }
}

internal sealed class InMemoryTokenStore : IOAuthTokenStore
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

internal sealed class EmptyProviderCatalog : IKnownImapProviderCatalog;
