using System.Security.Cryptography;
using System.Text;
using Seldevex.Authentication;
using Seldevex.Authentication.OAuth;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Platform;
using Seldevex.Stubs;

namespace Seldevex.Example;

/// <summary>
/// 008: one OAuth sign-in through the stand-in authorization server: discovery, registration,
/// the loopback redirect (a small "browser" follows the authorization URL), code exchange, refresh
/// and revoke.
/// </summary>
internal static class Part008
{
    public static async Task RunAsync()
    {
        await using var server = await OAuthServer.StartAsync();
        // The server's self-signed certificate is trusted through the user's root store while it runs.
        server.TrustForCurrentUser();

        var client = new OAuthProtocolClient();
        var metadata = await client.GetMetadataAsync(server.Issuer);
        var endpoints = client.CreateEndpoints(server.Issuer, metadata, OAuthTrustSource.Discovered);
        var registration = await client.RegisterClientAsync(endpoints.RegistrationEndpoint!, "openid email", preferCustomScheme: false);
        Console.WriteLine($"008 issuer {metadata.Issuer}: client {registration.ClientId} registered with a {registration.RedirectKind} redirect");

        var state = GoogleAuthorizationPkce.CreateState();
        var verifier = GoogleAuthorizationPkce.CreateCodeVerifier();
        var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        var received = await new OAuthLoopbackReceiver(new Browser(), null!).ReceiveAsync(
            redirect => client.BuildAuthorizationUri(endpoints, registration.ClientId, "openid email", null!, redirect, state, challenge, "ann@example.com"),
            state,
            server.Issuer,
            "Stand-in server",
            null,
            TimeSpan.FromSeconds(30),
            CancellationToken.None);
        Console.WriteLine($"008 code received on {received!.RedirectUri}");

        var tokens = await client.ExchangeCodeAsync(endpoints.TokenEndpoint, registration.ClientId, received.Code, verifier, received.RedirectUri, null!);
        Console.WriteLine($"008 signed in: access token {tokens.AccessToken[..8]}..., expires {tokens.ExpiresAtUtc:O}, scope '{tokens.Scope}'");

        var refreshed = await client.RefreshAsync(endpoints.TokenEndpoint, registration.ClientId, tokens.RefreshToken!, null!);
        Console.WriteLine($"008 refreshed: access token {refreshed.AccessToken[..8]}...");

        await client.RevokeAsync(endpoints.RevocationEndpoint!, registration.ClientId, refreshed.RefreshToken!, "refresh_token");
        Console.WriteLine("008 refresh token revoked");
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
}
