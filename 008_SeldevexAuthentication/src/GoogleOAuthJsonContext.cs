namespace Seldevex.Authentication
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Seldevex.Authentication.StoredGoogleToken))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Seldevex.Authentication.GoogleOAuthTokenResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Seldevex.Authentication.GoogleOAuthErrorResponse))]
    internal partial class GoogleOAuthJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
    }
}
