/*
 * Account details tabs: general, mail, calendar, people and to-do.
 */
namespace Seldevex.Core.Domain.Models.Navigation;

public enum AccountDetailsTab
{
    General,
    Mail,
    Calendar,
    People,
    ToDo
}
