/*
 * Orientation of a calendar rail: horizontal or vertical.
 */
namespace Seldevex.Core.Domain.Models.Calendar;

public enum CalendarRailAxis
{
    Horizontal,
    Vertical
}
