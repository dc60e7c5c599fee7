/*
 * Calendar view spans: day, work week, week or month.
 */
namespace Seldevex.Core.Domain.Enums;

public enum CalendarDisplayType
{
    Day,
    WorkWeek,
    Week,
    Month,
}
