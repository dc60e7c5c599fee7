/*
 * Has every AccountGroupIcon name but at other numbers, so PeopleLink is 14 here and 0 there;
 * convert the two by name.
 */
namespace Seldevex.Core.Domain.Enums;

public enum SeldevexIconGlyph
{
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
    PeopleLink,
    DailyBriefing,
    Note,
    Translate,
    Edit,
    Microphone,
}
