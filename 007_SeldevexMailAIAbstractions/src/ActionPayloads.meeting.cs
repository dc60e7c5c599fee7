namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Payload for <c>view_calendar_event</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record ViewCalendarEventActionPayload : BriefingActionPayload;
