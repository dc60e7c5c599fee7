namespace Seldevex.Core.Domain.Models.Ai;

/// <summary>
/// Local guardrail for one persisted MIME/HTML body. Desktop mail bodies are not text chat
/// prompts; missing OPFS/local API checkpoints must fail before AI Foundry is called.
/// </summary>
public static class DraftRewriteLimits
{
    /// <summary>
    /// If compared to string.Length, this counts 120,000 UTF-16 chars, not bytes.
    /// </summary>
    public const int MaximumHtmlLength = 120_000;
}
