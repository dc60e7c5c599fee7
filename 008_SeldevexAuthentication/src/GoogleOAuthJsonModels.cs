namespace Seldevex.Authentication;

/// <summary>
/// Google's token endpoint response.
/// </summary>
public sealed class GoogleOAuthTokenResponse
{
}

/// <summary>
/// Google's OAuth error response.
/// </summary>
public sealed class GoogleOAuthErrorResponse
{
}

/// <summary>
/// A Google grant as kept on this device.
/// </summary>
public sealed class StoredGoogleToken
{
}
