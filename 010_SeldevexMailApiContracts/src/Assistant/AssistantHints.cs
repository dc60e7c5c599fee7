using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// Composer settings the UI may pin onto a single call. The known values are
/// listed in <see cref="Tones"/>, <see cref="Lengths"/> and <see cref="Signoffs"/>.
/// </summary>
public sealed record AssistantHints(
    string? Language = null,
    string? Tone = null,
    string? Length = null,
    string? Signoff = null)
{
    /// <summary>
    /// "short" appears in both Tones and Lengths, so a bare value does not say which setting it is.
    /// </summary>
    public static readonly IReadOnlyList<string> Tones = ["formal", "friendly", "short"];
    public static readonly IReadOnlyList<string> Lengths = ["short", "medium", "long"];
    public static readonly IReadOnlyList<string> Signoffs = ["none", "firstName"];
}
