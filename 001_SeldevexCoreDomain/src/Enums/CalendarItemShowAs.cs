/*
 * Availability a calendar item shows; Free is the default value.
 */
namespace Seldevex.Core.Domain.Enums;

public enum CalendarItemShowAs
{
    Free,
    Tentative,
    Busy,
    OutOfOffice,
    WorkingElsewhere,
}
