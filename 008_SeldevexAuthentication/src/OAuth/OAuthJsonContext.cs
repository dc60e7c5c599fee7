using System.Text.Json;
using System.Text.Json.Serialization;

namespace Seldevex.Authentication.OAuth;

[JsonSerializable(typeof(OAuthServerMetadata))]
[JsonSerializable(typeof(OAuthClientRegistrationRequest))]
[JsonSerializable(typeof(OAuthClientRegistrationResponse))]
[JsonSerializable(typeof(OAuthTokenResponse))]
[JsonSerializable(typeof(OAuthErrorResponse))]
[JsonSerializable(typeof(OAuthStoredToken))]
internal partial class OAuthJsonContext : JsonSerializerContext
{
}
