namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Payload for <c>add_to_calendar</c> action. References a temporal entry by its index
/// in the agent's <c>temporal_references</c> list (0-indexed).
/// </summary>
public sealed record AddToCalendarActionPayload : BriefingActionPayload
{
    /// <summary>
    /// 0-indexed position into the session's <c>temporal_references</c> list (preserved from
    /// the agent's emission order). Defaults to -1 when no entry is referenced.
    /// </summary>
    public int TemporalReferenceIndex { get; init; } = -1;
}
