using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Seldevex.Authentication.OAuth;

/// <summary>
/// Authorization server metadata (RFC 8414 / OpenID Connect Discovery).
/// </summary>
public sealed class OAuthServerMetadata
{
    [JsonPropertyName("issuer")]
    public string? Issuer { get; set; }

    [JsonPropertyName("authorization_endpoint")]
    public string? AuthorizationEndpoint { get; set; }

    [JsonPropertyName("token_endpoint")]
    public string? TokenEndpoint { get; set; }

    [JsonPropertyName("revocation_endpoint")]
    public string? RevocationEndpoint { get; set; }

    [JsonPropertyName("registration_endpoint")]
    public string? RegistrationEndpoint { get; set; }

    [JsonPropertyName("scopes_supported")]
    public List<string>? ScopesSupported { get; set; }
}

/// <summary>
/// Dynamic client registration request (RFC 7591).
/// </summary>
public sealed class OAuthClientRegistrationRequest
{
    [JsonPropertyName("client_name")]
    public string? ClientName { get; set; }

    [JsonPropertyName("redirect_uris")]
    public List<string>? RedirectUris { get; set; }

    [JsonPropertyName("grant_types")]
    public List<string>? GrantTypes { get; set; }

    [JsonPropertyName("response_types")]
    public List<string>? ResponseTypes { get; set; }

    [JsonPropertyName("token_endpoint_auth_method")]
    public string? TokenEndpointAuthMethod { get; set; }

    [JsonPropertyName("application_type")]
    public string? ApplicationType { get; set; }

    [JsonPropertyName("scope")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Scope { get; set; }
}

/// <summary>
/// Dynamic client registration response (RFC 7591).
/// </summary>
public sealed class OAuthClientRegistrationResponse
{
    [JsonPropertyName("client_id")]
    public string? ClientId { get; set; }
}

/// <summary>
/// Token endpoint response (RFC 6749 §5.1). expires_in is kept raw because servers send it as a
/// number or as a string.
/// </summary>
public sealed class OAuthTokenResponse
{
    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    [JsonPropertyName("token_type")]
    public string? TokenType { get; set; }

    [JsonPropertyName("refresh_token")]
    public string? RefreshToken { get; set; }

    [JsonPropertyName("expires_in")]
    public JsonElement ExpiresIn { get; set; }

    [JsonPropertyName("scope")]
    public string? Scope { get; set; }
}

/// <summary>
/// Error response of an OAuth endpoint (RFC 6749 §5.2).
/// </summary>
public sealed class OAuthErrorResponse
{
    [JsonPropertyName("error")]
    public string? Error { get; set; }
}

/// <summary>
/// The grant kept by <see cref="IOAuthTokenStore"/> for one account or setup session: the tokens
/// and what is needed to refresh them.
/// </summary>
public sealed class OAuthStoredToken
{
    [JsonPropertyName("token_endpoint")]
    public string? TokenEndpoint { get; set; }

    [JsonPropertyName("client_id")]
    public string? ClientId { get; set; }

    [JsonPropertyName("resource")]
    public string? Resource { get; set; }

    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    [JsonPropertyName("refresh_token")]
    public string? RefreshToken { get; set; }

    [JsonPropertyName("expires_at_utc")]
    public DateTimeOffset ExpiresAtUtc { get; set; }

    [JsonPropertyName("scope")]
    public string? Scope { get; set; }
}
