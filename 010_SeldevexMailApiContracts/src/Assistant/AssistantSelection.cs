using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// What the UI has selected right now, used to resolve "this", "these",
/// "unread", "do that for all".
/// </summary>
public sealed record AssistantSelection(
    AssistantSelectionKind Kind,
    int Count,
    List<string>? Flags = null)
{
    /// <summary>
    /// Upper bound for Count; this record's own code does not clamp or check Count against it.
    /// </summary>
    public const int MaxCount = 500;
}
