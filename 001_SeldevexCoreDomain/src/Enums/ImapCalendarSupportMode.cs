/*
 * NotSupportedByAccount, the default, means no calendar; CalDav means CalDAV provides calendars.
 */
namespace Seldevex.Core.Domain.Enums;

public enum ImapCalendarSupportMode
{
    NotSupportedByAccount,
    CalDav,
}
