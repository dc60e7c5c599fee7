namespace Seldevex.Core.Domain.Enums;

/// <summary>
/// Icons an account group can show. PeopleLink is the default for a group with no stored icon.
/// </summary>
public enum AccountGroupIcon
{
    PeopleLink,
    People,
    PeopleTeam,
    Briefcase,
    Home,
    Heart,
    Globe,
    Star,
    Shield,
    Cart,
    Airplane,
    Tag,
    Folder,
    Mail,
    Lightbulb,
}
