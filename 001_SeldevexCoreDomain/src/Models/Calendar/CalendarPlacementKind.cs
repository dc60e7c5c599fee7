/*
 * How an event is placed: as timed, as all-day, or in a month cell.
 */
namespace Seldevex.Core.Domain.Models.Calendar;

public enum CalendarPlacementKind
{
    Timed,
    AllDay,
    MonthCell
}
