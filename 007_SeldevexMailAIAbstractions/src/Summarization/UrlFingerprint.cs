namespace Seldevex.Mail.AI.Abstractions.Summarization;

/// <summary>
/// A link found in a mail: its target, the text the reader sees for it, and where it was found.
/// </summary>
public sealed record UrlFingerprint
{
    public string OriginalUrl { get; init; } = string.Empty;

    public string VisibleLabel { get; init; } = string.Empty;

    public UrlSource Source { get; init; }
}

public enum UrlSource
{
    Html,
    PlainText
}
