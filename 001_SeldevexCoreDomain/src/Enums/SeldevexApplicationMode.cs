/*
 * Top-level app sections: mail, calendar, contacts and settings.
 */
namespace Seldevex.Core.Domain.Enums;

public enum SeldevexApplicationMode
{
    Mail,
    Calendar,
    Contact,
    Settings,
}
