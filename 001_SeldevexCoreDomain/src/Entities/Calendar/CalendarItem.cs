namespace Seldevex.Core.Domain.Entities.Calendar;

public class CalendarItem
{
}
