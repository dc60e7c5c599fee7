namespace Seldevex.Core.Domain.Entities.Calendar;

public class AccountCalendar
{
    public Guid Id { get; set; }
    public Guid AccountId { get; set; }
    public string Name { get; set; }
    public string RemoteCalendarId { get; set; }
    public bool IsPrimary { get; set; }
    public bool IsReadOnly { get; set; }
    public bool IsSynchronizationEnabled { get; set; }

    /// <summary>
    /// The calendar is shown in the calendar view (the user did not turn it off).
    /// </summary>
    public bool IsExtended { get; set; } = true;
}
