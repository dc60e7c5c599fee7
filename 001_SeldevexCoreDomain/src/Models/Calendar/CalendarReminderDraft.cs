using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Calendar;

/// <summary>
/// A reminder value: the <see cref="OffsetSeconds"/> lead time relative to the
/// event start, and how it is delivered.
/// </summary>
/// <param name="OffsetSeconds">Lead time in seconds.</param>
/// <param name="ReminderType">How the reminder is delivered when it fires.</param>
public sealed record CalendarReminderDraft(long OffsetSeconds, CalendarItemReminderType ReminderType);
