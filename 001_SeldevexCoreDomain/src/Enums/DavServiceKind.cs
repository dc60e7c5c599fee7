/*
 * Distinguishes CalDAV (calendars) from CardDAV (contacts) services.
 */
namespace Seldevex.Core.Domain.Enums;

public enum DavServiceKind
{
    CalDav,
    CardDav,
}
