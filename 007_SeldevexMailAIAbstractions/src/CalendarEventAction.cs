namespace Seldevex.Mail.AI.Abstractions;

/// <summary>A meeting or calendar event with a parsed start time.</summary>
public sealed record CalendarEventAction(string Evidence, string Title, DateTime Start, DateTime? End, bool AllDay, string? TimeZone, string? Location, string? JoinUrl) : MailSmartAction(Evidence);
