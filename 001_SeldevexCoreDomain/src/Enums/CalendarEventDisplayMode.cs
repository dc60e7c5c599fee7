/*
 * Layout modes for calendar events; Squeezed is the default value.
 */
namespace Seldevex.Core.Domain.Enums;

public enum CalendarEventDisplayMode
{
    Squeezed,
    Overlapped,
    LimitedOverlap,
    ProtectTitles,
}
