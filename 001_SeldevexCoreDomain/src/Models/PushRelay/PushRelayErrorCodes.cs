/*
 * Lowercase snake_case error code strings for the push relay, covering auth and access, request
 * faults, mailbox limits, provider problems and service availability.
 */
namespace Seldevex.Core.Domain.Models.PushRelay;

public static class PushRelayErrorCodes
{
    /// <summary>
    /// General HTTP-style failures come first, followed by mailbox-, provider- and service-specific
    /// codes.
    /// </summary>
    public const string Unauthorized = "unauthorized";
    public const string Forbidden = "forbidden";
    public const string NotFound = "not_found";
    public const string InvalidRequest = "invalid_request";
    public const string Conflict = "conflict";
    public const string RateLimited = "rate_limited";
    public const string AuthUnavailable = "auth_unavailable";
    public const string MailboxAlreadyAdded = "mailbox_already_added";
    public const string MailboxLimitReached = "mailbox_limit_reached";
    /// <summary>
    /// Provider codes keep rejected credentials apart from an unreachable or unsupported provider.
    /// </summary>
    public const string ProviderAuthFailed = "provider_auth_failed";
    public const string ProviderUnreachable = "provider_unreachable";
    public const string UnsupportedProvider = "unsupported_provider";
    public const string ServiceUnavailable = "service_unavailable";
    public const string InvalidResponse = "invalid_response";
    public const string SignInRequired = "sign_in_required";
}
