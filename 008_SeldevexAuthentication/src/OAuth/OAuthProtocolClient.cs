using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Authorization;

namespace Seldevex.Authentication.OAuth
{
    /// <summary>
    /// The OAuth 2.1 protocol over HTTPS: metadata discovery, dynamic client registration,
    /// PKCE authorization, code and refresh exchanges, and revocation.
    /// </summary>
    public sealed class OAuthProtocolClient : IOAuthProtocolClient
    {
        /// <summary>
        /// Client name sent at dynamic registration.
        /// </summary>
        public const string ClientName = "Seldevex Mail";

        /// <summary>
        /// Each issuer is tried at two well-known paths, the RFC 8414 one first and the OpenID
        /// Connect one second.
        /// </summary>
        private const string OAuthWellKnownPath = "/.well-known/oauth-authorization-server";
        private const string OpenIdWellKnownPath = "/.well-known/openid-configuration";
        /// <summary>
        /// Used when expires_in is missing, zero, negative or unparseable.
        /// </summary>
        private const int DefaultLifetimeSeconds = 3600;
        private const int MinimumLifetimeSeconds = 60;
        /// <summary>
        /// 31622400 seconds is 366 days; longer lifetimes from the server are cut to this.
        /// </summary>
        private const int MaximumLifetimeSeconds = 31622400;

        /// <summary>
        /// The redirect host used when the platform serves loopback redirects. Native-app
        /// registrations use 127.0.0.1 rather than "localhost" (RFC 8252).
        /// </summary>
        public static readonly Uri LoopbackRedirectUri = new("http://127.0.0.1/");

        private static readonly ILogger Logger = Log.ForContext<OAuthProtocolClient>();

        // One client for the app's lifetime. Redirects are never followed automatically.
        private static readonly HttpClient HttpClient = CreateHttpClient();

        private static HttpClient CreateHttpClient()
        {
            // Redirects stay off so that a 3xx from a metadata or token endpoint is never followed
            // to another host; metadata discovery treats a 3xx as "no document here".
            var handler = new HttpClientHandler { AllowAutoRedirect = false };

            return new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(30),
                MaxResponseContentBufferSize = 1048576,
                DefaultRequestHeaders =
                {
                    UserAgent = { new ProductInfoHeaderValue("SeldevexMail", "1.0") },
                    Accept = { new MediaTypeWithQualityHeaderValue("application/json") }
                }
            };
        }

        /// <summary>
        /// Throws on failure and never returns null. The error from the last URL tried is the one
        /// reported, and an issuer mismatch counts as a failure.
        /// </summary>
        public async Task<OAuthServerMetadata> GetMetadataAsync(string issuer, CancellationToken cancellationToken = default)
        {
            var issuerUri = RequireHttps(issuer, nameof(issuer));

            OAuthProtocolException lastFailure = null;

            foreach (var metadataUrl in GetMetadataUrls(issuerUri))
            {
                try
                {
                    var metadata = await FetchMetadataDocumentAsync(metadataUrl, cancellationToken).ConfigureAwait(false);
                    // A null result means this URL has no metadata, so the next well-known URL is
                    // tried without recording a failure.
                    if (metadata == null) continue;

                    // The document must name exactly the issuer that was asked for, ignoring only
                    // surrounding spaces and a trailing slash. Without this check, a document
                    // served under one issuer could point sign-in at another.
                    if (!IssuerEquals(metadata.Issuer, issuer))
                    {
                        lastFailure = new OAuthProtocolException(
                            "The metadata document names a different issuer.",
                            "issuer_mismatch");

                        continue;
                    }

                    return metadata;
                }
                catch (OAuthProtocolException ex)
                {
                    // A retryable outage at one URL does not stop the other URL from being tried.
                    lastFailure = ex;
                }
            }

            throw lastFailure ?? new OAuthProtocolException(
                "The issuer publishes no OAuth metadata.",
                "metadata_not_found");
        }

        /// <summary>
        /// Best-effort probe: returns null for an invalid host or when neither URL has a document
        /// with an issuer. The issuer is not compared with the host, and 5xx or network failures
        /// still throw.
        /// </summary>
        public async Task<OAuthServerMetadata> FindHostMetadataAsync(string host, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(host) || Uri.CheckHostName(host.Trim()) == UriHostNameType.Unknown)
                return null;

            var issuerUri = new Uri($"https://{host.Trim()}/");

            foreach (var metadataUrl in GetMetadataUrls(issuerUri))
            {
                var metadata = await FetchMetadataDocumentAsync(metadataUrl, cancellationToken).ConfigureAwait(false);
                if (metadata != null && !string.IsNullOrWhiteSpace(metadata.Issuer))
                    return metadata;
            }

            return null;
        }

        public async Task<OAuthEndpoints> ResolveEndpointsAsync(
            AccountOAuthProfile profile,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(profile);
            RequireHttps(profile.Issuer, "issuer");

            OAuthServerMetadata metadata = null;
            // Discovery runs only when the profile lacks the authorization or token endpoint. When
            // it does not run, there is no registration endpoint and no metadata in the result.
            var needsDiscovery = string.IsNullOrWhiteSpace(profile.AuthorizationEndpoint)
                || string.IsNullOrWhiteSpace(profile.TokenEndpoint);

            if (needsDiscovery)
                metadata = await GetMetadataAsync(profile.Issuer, cancellationToken).ConfigureAwait(false);

            // Endpoints set on the profile take precedence over discovered ones; blank values fall
            // back to the metadata.
            var authorization = Prefer(profile.AuthorizationEndpoint, metadata?.AuthorizationEndpoint);
            var token = Prefer(profile.TokenEndpoint, metadata?.TokenEndpoint);
            var revocation = Prefer(profile.RevocationEndpoint, metadata?.RevocationEndpoint);
            var registration = metadata?.RegistrationEndpoint;

            return BuildEndpoints(
                profile.Issuer,
                authorization,
                token,
                revocation,
                registration,
                metadata,
                profile.TrustSource);
        }

        public OAuthEndpoints CreateEndpoints(string issuer, OAuthServerMetadata metadata, OAuthTrustSource trustSource)
        {
            ArgumentNullException.ThrowIfNull(metadata);

            return BuildEndpoints(
                issuer,
                metadata.AuthorizationEndpoint,
                metadata.TokenEndpoint,
                metadata.RevocationEndpoint,
                metadata.RegistrationEndpoint,
                metadata,
                trustSource);
        }

        public async Task<OAuthClientRegistration> RegisterClientAsync(
            Uri registrationEndpoint,
            string scopes,
            bool preferCustomScheme,
            CancellationToken cancellationToken = default,
            bool allowLoopback = true)
        {
            var customSchemeRedirect = OAuthRedirect.CustomSchemeRedirectUri.AbsoluteUri;
            var loopbackRedirect = LoopbackRedirectUri.AbsoluteUri;

            // Each attempt is a complete dynamic client registration; when loopback redirects
            // are not allowed, only the custom scheme is offered.
            var attempts = new List<(List<string> RedirectUris, OAuthRedirectKind Kind)>();
            // If loopback is disallowed there is a single attempt, so any refusal is passed
            // straight to the caller.
            if (!allowLoopback)
            {
                attempts.Add((new List<string> { customSchemeRedirect }, OAuthRedirectKind.CustomScheme));
            }
            else if (preferCustomScheme)
            {
                // The first attempt offers both redirects. Servers that refuse a mixed list get
                // the custom scheme alone, then loopback alone. The kind reported is the redirect
                // the client should use.
                attempts.Add((new List<string> { customSchemeRedirect, loopbackRedirect }, OAuthRedirectKind.CustomScheme));
                attempts.Add((new List<string> { customSchemeRedirect }, OAuthRedirectKind.CustomScheme));
                attempts.Add((new List<string> { loopbackRedirect }, OAuthRedirectKind.Loopback));
            }
            else
            {
                attempts.Add((new List<string> { loopbackRedirect }, OAuthRedirectKind.Loopback));
                attempts.Add((new List<string> { customSchemeRedirect }, OAuthRedirectKind.CustomScheme));
            }

            // The loop has no bound because every path either returns or throws. The exception
            // filter lets the last attempt's error escape, and other kinds of failure end the loop
            // early.
            for (var index = 0; ; index++)
            {
                var (redirectUris, kind) = attempts[index];

                try
                {
                    var clientId = await RegisterAsync(
                        registrationEndpoint,
                        scopes,
                        redirectUris,
                        cancellationToken).ConfigureAwait(false);
                    return new OAuthClientRegistration(clientId, kind);
                }
                catch (OAuthProtocolException ex) when (index < attempts.Count - 1 && IsRefusedClientMetadata(ex))
                {
                    Logger.Information(
                        "OAuth registration with {RedirectKind} redirect ({RedirectCount}) was refused ({OAuthError}); trying the next redirect.",
                        kind,
                        redirectUris.Count,
                        ex.OAuthError ?? "no_oauth_error");
                }
            }
        }

        // A definitive statement from the server that the attempted metadata is unsupported
        // ("invalid_redirect_uri") or rejected ("invalid_client_metadata" / generic 400|422),
        // as opposed to a temporary outage or a rate limit.
        private static bool IsRefusedClientMetadata(OAuthProtocolException ex)
        {
            // A bare 400 or 422 counts as a refusal even without an OAuth error code, so the next
            // redirect set is tried.
            return ex.OAuthError is "invalid_redirect_uri" or "invalid_client_metadata"
                || ex.StatusCode is 400 or 422;
        }

        private async Task<string> RegisterAsync(
            Uri registrationEndpoint,
            string scopes,
            List<string> redirectUris,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(registrationEndpoint);
            RequireHttps(registrationEndpoint.AbsoluteUri, "registration_endpoint");

            var request = new OAuthClientRegistrationRequest
            {
                ClientName = ClientName,
                RedirectUris = redirectUris,
                GrantTypes = new List<string> { "authorization_code", "refresh_token" },
                ResponseTypes = new List<string> { "code" },
                TokenEndpointAuthMethod = "none",
                ApplicationType = "native",
                Scope = string.IsNullOrWhiteSpace(scopes) ? null : scopes.Trim()
            };

            var body = JsonSerializer.Serialize(request, OAuthJsonContext.Default.OAuthClientRegistrationRequest);
            using var content = new StringContent(body, Encoding.UTF8, "application/json");

            using var response = await SendAsync(
                () => HttpClient.PostAsync(registrationEndpoint, content, cancellationToken),
                "registration",
                cancellationToken).ConfigureAwait(false);

            var responseBody = await ReadBodyAsync(response, "registration", cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
                throw CreateErrorResponseException("Dynamic client registration failed.", response.StatusCode, responseBody, "registration");

            OAuthClientRegistrationResponse parsed;
            try
            {
                parsed = JsonSerializer.Deserialize(responseBody, OAuthJsonContext.Default.OAuthClientRegistrationResponse);
            }
            catch (JsonException ex)
            {
                throw new OAuthProtocolException(
                    "The registration response is not valid JSON.",
                    "invalid_registration_response",
                    (int)response.StatusCode,
                    retryable: true,
                    ex);
            }

            if (string.IsNullOrWhiteSpace(parsed?.ClientId))
            {
                throw new OAuthProtocolException(
                    "The registration response has no client_id.",
                    "invalid_registration_response",
                    (int)response.StatusCode);
            }

            return parsed.ClientId;
        }

        public Uri BuildAuthorizationUri(
            OAuthEndpoints endpoints,
            string clientId,
            string scopes,
            string resource,
            Uri redirectUri,
            string state,
            string codeChallenge,
            string loginHint)
        {
            ArgumentNullException.ThrowIfNull(endpoints);
            ArgumentException.ThrowIfNullOrWhiteSpace(clientId);
            ArgumentNullException.ThrowIfNull(redirectUri);

            var parameters = new List<KeyValuePair<string, string>>();
            Add(parameters, "response_type", "code");
            Add(parameters, "client_id", clientId);
            Add(parameters, "redirect_uri", redirectUri.AbsoluteUri);
            // Add skips blank values, so a missing scope, resource, state or login_hint is left
            // out of the query rather than sent empty.
            Add(parameters, "scope", scopes);
            Add(parameters, "resource", resource);
            Add(parameters, "state", state);
            Add(parameters, "code_challenge", codeChallenge);
            Add(parameters, "code_challenge_method", "S256");
            Add(parameters, "login_hint", loginHint);

            var authorizationText = endpoints.AuthorizationEndpoint.AbsoluteUri;
            var separator = string.IsNullOrEmpty(endpoints.AuthorizationEndpoint.Query) ? "?" : "&";

            return new Uri(authorizationText + separator + EncodeQuery(parameters));
        }

        public Task<OAuthTokenResult> ExchangeCodeAsync(
            Uri tokenEndpoint,
            string clientId,
            string code,
            string codeVerifier,
            Uri redirectUri,
            string resource,
            CancellationToken cancellationToken = default)
        {
            var form = new List<KeyValuePair<string, string>>();
            Add(form, "grant_type", "authorization_code");
            Add(form, "code", code);
            // The redirect_uri must match the one in the authorization request exactly, which is
            // why both read AbsoluteUri.
            Add(form, "redirect_uri", redirectUri.AbsoluteUri);
            Add(form, "client_id", clientId);
            Add(form, "code_verifier", codeVerifier);
            Add(form, "resource", resource);

            return PostTokenRequestAsync(tokenEndpoint, form, cancellationToken);
        }

        public Task<OAuthTokenResult> RefreshAsync(
            Uri tokenEndpoint,
            string clientId,
            string refreshToken,
            string resource,
            CancellationToken cancellationToken = default)
        {
            var form = new List<KeyValuePair<string, string>>();
            Add(form, "grant_type", "refresh_token");
            Add(form, "refresh_token", refreshToken);
            Add(form, "client_id", clientId);
            Add(form, "resource", resource);

            return PostTokenRequestAsync(tokenEndpoint, form, cancellationToken);
        }

        public async Task RevokeAsync(
            Uri revocationEndpoint,
            string clientId,
            string token,
            string tokenTypeHint,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(revocationEndpoint);
            RequireHttps(revocationEndpoint.AbsoluteUri, "revocation_endpoint");

            var form = new List<KeyValuePair<string, string>>();
            Add(form, "token", token);
            Add(form, "token_type_hint", tokenTypeHint);
            Add(form, "client_id", clientId);

            using var content = new FormUrlEncodedContent(form);

            using var response = await SendAsync(
                () => HttpClient.PostAsync(revocationEndpoint, content, cancellationToken),
                "revocation",
                cancellationToken).ConfigureAwait(false);

            // A successful revocation's body is never read; only failure bodies are parsed for an
            // OAuth error.
            if (!response.IsSuccessStatusCode)
            {
                var errorBody = await ReadBodyAsync(response, "revocation", cancellationToken).ConfigureAwait(false);
                throw CreateErrorResponseException("Token revocation failed.", response.StatusCode, errorBody, "revocation");
            }
        }

        internal static Uri RequireHttps(string value, string name)
        {
            // User info and fragments are rejected as well as non-HTTPS schemes. Surrounding
            // whitespace is trimmed before parsing.
            if (string.IsNullOrWhiteSpace(value)
                || !Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri)
                || uri.Scheme != Uri.UriSchemeHttps
                || !string.IsNullOrEmpty(uri.UserInfo)
                || !string.IsNullOrEmpty(uri.Fragment))
            {
                throw new OAuthProtocolException(
                    $"The OAuth {name} must be an absolute HTTPS URL.",
                    "invalid_endpoint");
            }

            return uri;
        }

        public static bool IssuerEquals(string documentIssuer, string requestedIssuer)
        {
            return !string.IsNullOrWhiteSpace(documentIssuer)
                && string.Equals(
                    documentIssuer.Trim().TrimEnd('/'),
                    requestedIssuer.Trim().TrimEnd('/'),
                    StringComparison.Ordinal);
        }

        private static OAuthEndpoints BuildEndpoints(
            string issuer,
            string authorizationEndpoint,
            string tokenEndpoint,
            string revocationEndpoint,
            string registrationEndpoint,
            OAuthServerMetadata metadata,
            OAuthTrustSource trustSource)
        {
            var issuerUri = RequireHttps(issuer, "issuer");

            var authorization = RequireHttps(authorizationEndpoint, "authorization_endpoint");
            var token = RequireHttps(tokenEndpoint, "token_endpoint");
            // Revocation and registration are optional and become null when blank; authorization
            // and token endpoints are required.
            var revocation = string.IsNullOrWhiteSpace(revocationEndpoint)
                ? null
                : RequireHttps(revocationEndpoint, "revocation_endpoint");
            var registration = string.IsNullOrWhiteSpace(registrationEndpoint)
                ? null
                : RequireHttps(registrationEndpoint, "registration_endpoint");

            // Unless the entry was imported, every endpoint must live on the issuer's host.
            if (trustSource != OAuthTrustSource.Imported)
            {
                EnsureSameHost(issuerUri, authorization, "authorization_endpoint");
                EnsureSameHost(issuerUri, token, "token_endpoint");

                if (revocation != null)
                    EnsureSameHost(issuerUri, revocation, "revocation_endpoint");

                if (registration != null)
                    EnsureSameHost(issuerUri, registration, "registration_endpoint");
            }

            return new OAuthEndpoints(issuer.Trim(), authorization, token, revocation, registration, metadata);
        }

        private static void EnsureSameHost(Uri issuer, Uri endpoint, string name)
        {
            // Comparison uses the IDN (punycode) form, so Unicode and ASCII spellings of one host
            // match; ports are not compared.
            if (!string.Equals(issuer.IdnHost, endpoint.IdnHost, StringComparison.OrdinalIgnoreCase))
            {
                throw new OAuthProtocolException(
                    $"The OAuth {name} is not on the issuer's host.",
                    "endpoint_host_mismatch");
            }
        }

        private static IEnumerable<Uri> GetMetadataUrls(Uri issuer)
        {
            var path = issuer.AbsolutePath.TrimEnd('/');
            var origin = issuer.GetLeftPart(UriPartial.Authority);

            // RFC 8414 §3: insert the well-known suffix between the host and the path component.
            yield return new Uri(origin + OAuthWellKnownPath + path);

            // OpenID Connect Discovery: append the suffix after the path component.
            yield return new Uri(origin + path + OpenIdWellKnownPath);
        }

        /// <returns>The decoded document, or <c>null</c> when this URL has no metadata.</returns>
        private static async Task<OAuthServerMetadata> FetchMetadataDocumentAsync(
            Uri url,
            CancellationToken cancellationToken)
        {
            using var response = await SendAsync(
                () => HttpClient.GetAsync(url, cancellationToken),
                "metadata",
                cancellationToken).ConfigureAwait(false);

            // 404, a 3xx, or any other refusal means this URL has no metadata, and the caller
            // tries the next one. Any 5xx is a server outage, so it is retryable.
            if ((int)response.StatusCode >= 500)
            {
                throw new OAuthProtocolException(
                    "The metadata endpoint is unavailable.",
                    statusCode: (int)response.StatusCode,
                    retryable: true);
            }

            if (!response.IsSuccessStatusCode)
                return null;

            var body = await ReadBodyAsync(response, "metadata", cancellationToken).ConfigureAwait(false);

            try
            {
                return JsonSerializer.Deserialize(body, OAuthJsonContext.Default.OAuthServerMetadata);
            }
            catch (JsonException)
            {
                // Malformed JSON is treated like a missing document, so the next URL is still
                // tried.
                return null;
            }
        }

        private static async Task<OAuthTokenResult> PostTokenRequestAsync(
            Uri tokenEndpoint,
            List<KeyValuePair<string, string>> form,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(tokenEndpoint);
            RequireHttps(tokenEndpoint.AbsoluteUri, "token_endpoint");

            using var content = new FormUrlEncodedContent(form);

            using var response = await SendAsync(
                () => HttpClient.PostAsync(tokenEndpoint, content, cancellationToken),
                "token",
                cancellationToken).ConfigureAwait(false);

            var body = await ReadBodyAsync(response, "token", cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
                throw CreateErrorResponseException("The token request failed.", response.StatusCode, body, "token");

            OAuthTokenResponse parsed;
            try
            {
                parsed = JsonSerializer.Deserialize(body, OAuthJsonContext.Default.OAuthTokenResponse);
            }
            catch (JsonException ex)
            {
                throw new OAuthProtocolException(
                    "The token response is not valid JSON.",
                    statusCode: (int)response.StatusCode,
                    retryable: true,
                    inner: ex);
            }

            if (parsed == null || string.IsNullOrWhiteSpace(parsed.AccessToken))
            {
                throw new OAuthProtocolException(
                    "The token response has no access_token.",
                    statusCode: (int)response.StatusCode,
                    retryable: true);
            }

            // A missing token_type is accepted; any type other than Bearer is rejected as not
            // retryable.
            if (!string.IsNullOrWhiteSpace(parsed.TokenType)
                && !string.Equals(parsed.TokenType, "Bearer", StringComparison.OrdinalIgnoreCase))
            {
                throw new OAuthProtocolException(
                    "The token endpoint returned an unsupported token type.",
                    "unsupported_token_type",
                    (int)response.StatusCode);
            }

            return new OAuthTokenResult(
                parsed.AccessToken,
                string.IsNullOrWhiteSpace(parsed.RefreshToken) ? null : parsed.RefreshToken,
                DateTimeOffset.UtcNow.AddSeconds(ParseLifetimeSeconds(parsed.ExpiresIn)),
                string.IsNullOrWhiteSpace(parsed.Scope) ? null : parsed.Scope);
        }

        /// <summary>
        /// Accepts a JSON number or a digit-only string; "3600" and 3600 both give 3600. Fractions,
        /// signs, spaces and out-of-range values yield 3600 by default, and 30 becomes 60.
        /// </summary>
        internal static int ParseLifetimeSeconds(JsonElement expiresIn)
        {
            long value = 0;

            if (expiresIn.ValueKind == JsonValueKind.Number && expiresIn.TryGetInt64(out var numeric))
            {
                value = numeric;
            }
            else if (expiresIn.ValueKind == JsonValueKind.String
                && long.TryParse(expiresIn.GetString(), NumberStyles.None, CultureInfo.InvariantCulture, out var parsed))
            {
                value = parsed;
            }

            if (value <= 0) value = DefaultLifetimeSeconds;

            return (int)Math.Clamp(value, MinimumLifetimeSeconds, MaximumLifetimeSeconds);
        }

        private static async Task<HttpResponseMessage> SendAsync(
            Func<Task<HttpResponseMessage>> send,
            string operation,
            CancellationToken cancellationToken)
        {
            try
            {
                return await send().ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                Logger.Information(
                    "OAuth {Operation} request could not reach the server ({ErrorType}).",
                    operation,
                    ex.HttpRequestError);

                throw new OAuthProtocolException(
                    $"The OAuth {operation} request could not reach the server.",
                    retryable: true,
                    inner: ex);
            }
            catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
            {
                Logger.Information("OAuth {Operation} request timed out.", operation);

                throw new OAuthProtocolException(
                    $"The OAuth {operation} request timed out.",
                    retryable: true,
                    inner: ex);
            }
        }

        private static async Task<string> ReadBodyAsync(
            HttpResponseMessage response,
            string operation,
            CancellationToken cancellationToken)
        {
            try
            {
                // The buffer limit on the client makes an oversized body fail here as an
                // HttpRequestException, which is reported as retryable.
                return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                throw new OAuthProtocolException(
                    $"The OAuth {operation} response could not be read.",
                    statusCode: (int)response.StatusCode,
                    retryable: true,
                    inner: ex);
            }
            catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
            {
                throw new OAuthProtocolException(
                    $"The OAuth {operation} response timed out.",
                    statusCode: (int)response.StatusCode,
                    retryable: true,
                    inner: ex);
            }
        }

        private static OAuthProtocolException CreateErrorResponseException(
            string message,
            HttpStatusCode statusCode,
            string body,
            string operation)
        {
            var status = (int)statusCode;
            var oauthError = TryReadOAuthError(body);

            Logger.Warning(
                "OAuth {Operation} request failed with {StatusCode} {OAuthError}.",
                operation,
                status,
                oauthError ?? "no_oauth_error");

            // 5xx responses and bodies without an OAuth error are retryable, as are the known
            // temporary OAuth errors.
            var retryable = status >= 500
                || oauthError is null
                || oauthError is "temporarily_unavailable" or "server_error";

            return new OAuthProtocolException(message, oauthError, status, retryable);
        }

        private static string TryReadOAuthError(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return null;

            try
            {
                var parsed = JsonSerializer.Deserialize(body, OAuthJsonContext.Default.OAuthErrorResponse);
                var error = parsed?.Error;

                // Error codes are short ASCII tokens (RFC 6749); never splice anything else
                // into log output.
                return !string.IsNullOrWhiteSpace(error) && error.Length <= 64 && error.All(IsErrorCodeCharacter)
                    ? error
                    : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static bool IsErrorCodeCharacter(char value) => value >= ' ' && value <= '~' && value != '"' && value != '\\';

        private static string Prefer(string explicitValue, string fallback)
        {
            return !string.IsNullOrWhiteSpace(explicitValue) ? explicitValue : fallback;
        }

        private static void Add(List<KeyValuePair<string, string>> parameters, string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                parameters.Add(new KeyValuePair<string, string>(name, value));
        }

        private static string EncodeQuery(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            return string.Join("&", parameters.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
        }
    }
}
