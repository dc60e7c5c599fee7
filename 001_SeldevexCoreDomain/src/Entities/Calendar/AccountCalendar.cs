namespace Seldevex.Core.Domain.Entities.Calendar;

public class AccountCalendar
{
    public Guid Id { get; set; }
    public string RemoteCalendarId { get; set; }
    public string Name { get; set; }
    public bool IsPrimary { get; set; }
    public bool IsReadOnly { get; set; }
    public bool IsSynchronizationEnabled { get; set; }
}
