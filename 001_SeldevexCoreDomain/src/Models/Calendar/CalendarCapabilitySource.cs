/*
 * Source behind a calendar capability: none, local, or one of four providers.
 */
namespace Seldevex.Core.Domain.Models.Calendar;

public enum CalendarCapabilitySource
{
    None,
    Local,
    Outlook,
    Gmail,
    CalDav,
    Exchange
}
