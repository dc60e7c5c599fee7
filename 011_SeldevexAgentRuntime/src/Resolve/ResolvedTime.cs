namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// The resolved absolute time handed to the envelope (built from the author's parameters by the
/// library's time segments, Calendar-agent §7.3.1). Recurrence carries its rule value — recurrence is
/// in the architecture, a recurring event is a stated supported create (§13). Vague lets tools fail
/// modifiers richly; the adapter asks for exact times in normal language (§2.12, §19.16).
/// </summary>
public sealed record ResolvedTime(
    DateTime? Start,
    DateTime? End,
    bool AllDay,
    IReadOnlyList<string> Assumed,
    string? TimeZoneId = null,
    bool Vague = false,
    string? Recurrence = null)
{
    /// <summary>
    /// Shared "no time given" value: every field null or false and no assumptions.
    /// </summary>
    public static readonly ResolvedTime Empty = new(null, null, false, [], null, false, null);
}
