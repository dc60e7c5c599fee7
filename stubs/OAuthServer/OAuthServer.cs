// Stand-in for an OAuth 2.1 authorization server (the mail provider's sign-in server), which cannot
// be had here. It is a small ASP.NET Core server listening on 127.0.0.1 only, over HTTPS with a
// self-signed certificate made when it starts, for the tests and the example: metadata (RFC 8414)
// whose issuer is its own address, dynamic client registration (RFC 7591), authorize (approves at
// once, no user interaction; redirects with code, state and iss per RFC 9207), token
// (authorization_code with the PKCE S256 check, refresh_token with rotation), revoke (RFC 7009).
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Seldevex.Stubs;

/// <summary>A running stand-in authorization server. Dispose it to stop it.</summary>
public sealed class OAuthServer : IAsyncDisposable
{
    public const string AuthorizePath = "/authorize";
    public const string TokenPath = "/token";
    public const string RegisterPath = "/register";
    public const string RevokePath = "/revoke";

    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(1);
    private const int AccessTokenLifetimeSeconds = 3600;

    private readonly WebApplication _app;
    private readonly ServerState _state;
    private bool _trusted;

    private OAuthServer(WebApplication app, ServerState state, X509Certificate2 certificate)
    {
        _app = app;
        _state = state;
        Certificate = certificate;
    }

    /// <summary>The issuer, <c>https://127.0.0.1:port</c>, without a trailing slash.</summary>
    public string Issuer => _state.Issuer;

    /// <summary>The self-signed certificate the server presents (127.0.0.1 and localhost).</summary>
    public X509Certificate2 Certificate { get; }

    /// <summary>Starts a server on 127.0.0.1, on the given port or else a free one.</summary>
    public static async Task<OAuthServer> StartAsync(int port = 0, CancellationToken cancellationToken = default)
    {
        var certificate = CreateCertificate();
        var state = new ServerState();

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(options =>
            options.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));

        var app = builder.Build();

        app.MapGet("/.well-known/oauth-authorization-server", () => Results.Json(state.Metadata()));
        app.MapPost(RegisterPath, state.RegisterAsync);
        app.MapGet(AuthorizePath, state.Authorize);
        app.MapPost(TokenPath, state.TokenAsync);
        app.MapPost(RevokePath, state.RevokeAsync);

        await app.StartAsync(cancellationToken).ConfigureAwait(false);

        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        state.Issuer = "https://127.0.0.1:" + new Uri(address).Port;
        return new OAuthServer(app, state, certificate);
    }

    /// <summary>
    /// Makes this process (and every process of this user) trust the certificate, by adding it to
    /// the current user's root store; it is taken out again when the server stops.
    /// </summary>
    public void TrustForCurrentUser()
    {
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(X509CertificateLoader.LoadCertificate(Certificate.RawData));
        _trusted = true;
    }

    /// <summary>
    /// Registers a client the way a provider's developer console does, for clients that are not
    /// registered dynamically (Google's installed apps).
    /// </summary>
    public void AddClient(string clientId, params string[] redirectUris)
        => _state.Clients[clientId] = new Client(clientId, redirectUris);

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync().ConfigureAwait(false);
        await _app.DisposeAsync().ConfigureAwait(false);

        if (_trusted)
        {
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(X509CertificateLoader.LoadCertificate(Certificate.RawData));
        }
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));

        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(7));
        // Round trip through PKCS#12 so the private key is usable by the TLS stack on every platform.
        return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pkcs12), null);
    }

    private sealed record Client(string ClientId, IReadOnlyList<string> RedirectUris);

    private sealed record Grant(string ClientId, string? Scope, string? LoginHint);

    private sealed record PendingCode(Grant Grant, string RedirectUri, string CodeChallenge, DateTimeOffset ExpiresAtUtc);

    private sealed class ServerState
    {
        private readonly RSA _signingKey = RSA.Create(2048);

        public string Issuer { get; set; } = string.Empty;

        public ConcurrentDictionary<string, Client> Clients { get; } = new(StringComparer.Ordinal);

        private ConcurrentDictionary<string, PendingCode> Codes { get; } = new(StringComparer.Ordinal);

        private ConcurrentDictionary<string, Grant> AccessTokens { get; } = new(StringComparer.Ordinal);

        private ConcurrentDictionary<string, Grant> RefreshTokens { get; } = new(StringComparer.Ordinal);

        public object Metadata() => new
        {
            issuer = Issuer,
            authorization_endpoint = Issuer + AuthorizePath,
            token_endpoint = Issuer + TokenPath,
            registration_endpoint = Issuer + RegisterPath,
            revocation_endpoint = Issuer + RevokePath,
            response_types_supported = new[] { "code" },
            grant_types_supported = new[] { "authorization_code", "refresh_token" },
            code_challenge_methods_supported = new[] { "S256" },
            token_endpoint_auth_methods_supported = new[] { "none" },
            scopes_supported = new[] { "openid", "email", "profile", "offline_access" },
            authorization_response_iss_parameter_supported = true,
        };

        public async Task<IResult> RegisterAsync(HttpRequest request)
        {
            JsonDocument document;
            try
            {
                document = await JsonDocument.ParseAsync(request.Body).ConfigureAwait(false);
            }
            catch (JsonException)
            {
                return Error(400, "invalid_client_metadata");
            }

            using (document)
            {
                if (!document.RootElement.TryGetProperty("redirect_uris", out var uris) || uris.ValueKind != JsonValueKind.Array || uris.GetArrayLength() == 0)
                    return Error(400, "invalid_redirect_uri");

                var redirectUris = new List<string>();
                foreach (var uri in uris.EnumerateArray())
                {
                    // OAuth 2.1 native clients: https, a loopback IP literal over http, or a private scheme.
                    if (uri.ValueKind != JsonValueKind.String
                        || !Uri.TryCreate(uri.GetString(), UriKind.Absolute, out var parsed)
                        || !string.IsNullOrEmpty(parsed.Fragment)
                        || parsed.Scheme == Uri.UriSchemeHttp && parsed.Host != "127.0.0.1" && parsed.Host != "[::1]")
                    {
                        return Error(400, "invalid_redirect_uri");
                    }

                    redirectUris.Add(uri.GetString()!);
                }

                var clientId = NewToken(16);
                Clients[clientId] = new Client(clientId, redirectUris);

                return Results.Json(new
                {
                    client_id = clientId,
                    client_id_issued_at = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    redirect_uris = redirectUris,
                    grant_types = new[] { "authorization_code", "refresh_token" },
                    response_types = new[] { "code" },
                    token_endpoint_auth_method = "none",
                }, statusCode: 201);
            }
        }

        public IResult Authorize(HttpRequest request)
        {
            var query = request.Query;
            string? clientId = query["client_id"];
            string? redirectUri = query["redirect_uri"];

            // An unknown client or redirect gets no redirect at all (RFC 6749 §4.1.2.1).
            if (clientId is null || !Clients.TryGetValue(clientId, out var client))
                return Results.Content("Unknown client.", "text/plain", statusCode: 400);
            if (redirectUri is null || !client.RedirectUris.Any(registered => RedirectMatches(registered, redirectUri)))
                return Results.Content("The redirect_uri is not registered for this client.", "text/plain", statusCode: 400);

            string? state = query["state"];
            if (query["response_type"] != "code")
                return Redirect(redirectUri, ("error", "unsupported_response_type"), ("state", state));

            // OAuth 2.1 requires PKCE, and only S256 is offered.
            string? challenge = query["code_challenge"];
            if (string.IsNullOrEmpty(challenge) || query["code_challenge_method"] != "S256")
                return Redirect(redirectUri, ("error", "invalid_request"), ("error_description", "PKCE S256 is required"), ("state", state));

            var code = NewToken(24);
            Codes[code] = new PendingCode(new Grant(clientId, query["scope"], query["login_hint"]),
                                          redirectUri,
                                          challenge,
                                          DateTimeOffset.UtcNow + CodeLifetime);

            return Redirect(redirectUri, ("code", code), ("state", state));
        }

        public async Task<IResult> TokenAsync(HttpRequest request)
        {
            if (!request.HasFormContentType)
                return Error(400, "invalid_request");

            var form = await request.ReadFormAsync().ConfigureAwait(false);
            string? clientId = form["client_id"];

            switch ((string?)form["grant_type"])
            {
                case "authorization_code":
                {
                    string? code = form["code"];
                    // A code is redeemed once, whatever the outcome.
                    if (code is null || !Codes.TryRemove(code, out var pending) || pending.ExpiresAtUtc < DateTimeOffset.UtcNow)
                        return Error(400, "invalid_grant");
                    if (pending.Grant.ClientId != clientId || pending.RedirectUri != form["redirect_uri"])
                        return Error(400, "invalid_grant");
                    // RFC 7636 limits a code_verifier to 43 to 128 unreserved characters; this
                    // stub takes any single value whose S256 hash matches, with no check on its
                    // length or characters.
                    if (form["code_verifier"] is not { Count: 1 } verifier
                        || Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier.ToString()))) != pending.CodeChallenge)
                        return Error(400, "invalid_grant");

                    return Issue(pending.Grant);
                }

                // A scope sent with a refresh request is not read here, and the new tokens keep
                // the grant's first scope, whereas RFC 6749 §6 lets a client ask for a narrower
                // one.
                case "refresh_token":
                {
                    string? refreshToken = form["refresh_token"];
                    // Refresh tokens rotate: the one presented is spent.
                    if (refreshToken is null || !RefreshTokens.TryRemove(refreshToken, out var grant))
                        return Error(400, "invalid_grant");
                    if (grant.ClientId != clientId)
                        return Error(400, "invalid_grant");

                    return Issue(grant);
                }

                default:
                    return Error(400, "unsupported_grant_type");
            }
        }

        public async Task<IResult> RevokeAsync(HttpRequest request)
        {
            if (!request.HasFormContentType)
                return Error(400, "invalid_request");

            var form = await request.ReadFormAsync().ConfigureAwait(false);
            string? token = form["token"];
            if (string.IsNullOrEmpty(token))
                return Error(400, "invalid_request");

            // RFC 7009: an unknown token is answered with 200 as well. A refresh token takes the
            // access tokens of its grant with it.
            if (RefreshTokens.TryGetValue(token, out var grant) && grant.ClientId == form["client_id"])
            {
                RefreshTokens.TryRemove(token, out _);
                foreach (var access in AccessTokens.Where(pair => ReferenceEquals(pair.Value, grant)).ToList())
                    AccessTokens.TryRemove(access.Key, out _);
            }
            else if (AccessTokens.TryGetValue(token, out grant) && grant.ClientId == form["client_id"])
            {
                AccessTokens.TryRemove(token, out _);
            }

            return Results.Ok();
        }

        private IResult Issue(Grant grant)
        {
            var accessToken = NewToken(32);
            var refreshToken = NewToken(32);
            AccessTokens[accessToken] = grant;
            RefreshTokens[refreshToken] = grant;

            var scopes = (grant.Scope ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var body = new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = AccessTokenLifetimeSeconds,
                ["refresh_token"] = refreshToken,
            };
            if (grant.Scope is not null) body["scope"] = grant.Scope;
            // No nonce claim is added, because the authorize step keeps no nonce; an OpenID
            // Connect provider must copy a requested nonce into the ID token. The metadata also
            // names no jwks_uri, so a client has no published key to check this signature with.
            if (scopes.Contains("openid")) body["id_token"] = CreateIdToken(grant);

            // RFC 6749 §5.1 requires a Cache-Control: no-store header on a response that carries
            // tokens; Results.Json sends this body without that header.
            return Results.Json(body);
        }

        /// <summary>A JWT signed RS256 with the server's key, naming the sign-in hint as the user.</summary>
        private string CreateIdToken(Grant grant)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var header = JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = "JWT" });
            var payload = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object?>
            {
                ["iss"] = Issuer,
                ["sub"] = Base64Url(SHA256.HashData(Encoding.UTF8.GetBytes(grant.LoginHint ?? grant.ClientId)))[..21],
                ["aud"] = grant.ClientId,
                ["iat"] = now,
                ["exp"] = now + AccessTokenLifetimeSeconds,
                ["email"] = grant.LoginHint,
            });

            var signingInput = Base64Url(header) + "." + Base64Url(payload);
            var signature = _signingKey.SignData(Encoding.ASCII.GetBytes(signingInput), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return signingInput + "." + Base64Url(signature);
        }

        /// <summary>
        /// Exact match, except that a loopback redirect matches on any port (RFC 8252 §7.3).
        /// </summary>
        private static bool RedirectMatches(string registered, string requested)
        {
            if (string.Equals(registered, requested, StringComparison.Ordinal))
                return true;

            return Uri.TryCreate(registered, UriKind.Absolute, out var left)
                && Uri.TryCreate(requested, UriKind.Absolute, out var right)
                && left.Scheme == Uri.UriSchemeHttp && right.Scheme == Uri.UriSchemeHttp
                && left.IsLoopback && left.Host == right.Host
                && left.PathAndQuery == right.PathAndQuery;
        }

        private IResult Redirect(string redirectUri, params (string Name, string? Value)[] parameters)
        {
            var query = string.Join("&", parameters.Append((Name: "iss", Value: (string?)Issuer))
                                                   .Where(pair => pair.Value is not null)
                                                   .Select(pair => pair.Name + "=" + Uri.EscapeDataString(pair.Value!)));
            return Results.Redirect(redirectUri + (redirectUri.Contains('?') ? "&" : "?") + query);
        }

        private static IResult Error(int status, string error)
            => Results.Json(new { error }, statusCode: status);

        private static string NewToken(int bytes) => Base64Url(RandomNumberGenerator.GetBytes(bytes));

        private static string Base64Url(byte[] value)
            => Convert.ToBase64String(value).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
