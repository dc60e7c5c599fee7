namespace Seldevex.Mail.Api.Contracts.Ai;

/// <summary>
/// Closed set of contexts in which the client can ask for a rewrite.
/// </summary>
public static class RewriteContexts
{
    /// <summary>Email is opened in the reader.</summary>
    public const string Reading = "reading";

    /// <summary>Email is being composed.</summary>
    public const string Composing = "composing";
}

/// <summary>
/// Cloud rewrite request. Carries the HTML body, the requested
/// rewrite mode, the target language and an optional context.
/// </summary>
public sealed record RewriteRequest(
    string Html,
    string Mode,
    string Language = "en",
    string? Context = null);

/// <summary>
/// Cloud rewrite result carrying the rewritten HTML.
/// </summary>
public sealed record AiTextResultDto(string Html);
