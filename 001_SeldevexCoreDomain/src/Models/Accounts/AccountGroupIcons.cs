/*
 * Maps account group icon values to glyphs and translated names, and turns stored or out-of-range
 * numbers into a defined icon. Normalize swaps any undefined value for PeopleLink. FromStoredValue
 * sends a nullable stored number through Normalize, so both null and unknown numbers become
 * PeopleLink. GetGlyph and GetDisplayName route every value without its own case, PeopleLink
 * included, to the PeopleLink glyph and the linked-people label.
 */
using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

public static class AccountGroupIcons
{
    /// <summary>
    /// Lists every defined icon, PeopleLink included, in the order Enum.GetValues returns, which is
    /// sorted by underlying value.
    /// </summary>
    public static AccountGroupIcon[] All { get; } = Enum.GetValues<AccountGroupIcon>();

    /// <summary>
    /// No Normalize call is needed here because the discard arm already sends undefined values to
    /// the PeopleLink glyph.
    /// </summary>
    public static SeldevexIconGlyph GetGlyph(AccountGroupIcon icon) => icon switch
    {
        AccountGroupIcon.People => SeldevexIconGlyph.People,
        AccountGroupIcon.PeopleTeam => SeldevexIconGlyph.PeopleTeam,
        AccountGroupIcon.Briefcase => SeldevexIconGlyph.Briefcase,
        AccountGroupIcon.Home => SeldevexIconGlyph.Home,
        AccountGroupIcon.Heart => SeldevexIconGlyph.Heart,
        AccountGroupIcon.Globe => SeldevexIconGlyph.Globe,
        AccountGroupIcon.Star => SeldevexIconGlyph.Star,
        AccountGroupIcon.Shield => SeldevexIconGlyph.Shield,
        AccountGroupIcon.Cart => SeldevexIconGlyph.Cart,
        AccountGroupIcon.Airplane => SeldevexIconGlyph.Airplane,
        AccountGroupIcon.Tag => SeldevexIconGlyph.Tag,
        AccountGroupIcon.Folder => SeldevexIconGlyph.Folder,
        AccountGroupIcon.Mail => SeldevexIconGlyph.Mail,
        AccountGroupIcon.Lightbulb => SeldevexIconGlyph.Lightbulb,
        _ => SeldevexIconGlyph.PeopleLink
    };

    public static AccountGroupIcon Normalize(AccountGroupIcon icon) =>
        Enum.IsDefined(icon) ? icon : AccountGroupIcon.PeopleLink;

    /// <summary>
    /// For example, null gives PeopleLink, and a number with no defined name also gives PeopleLink
    /// after the cast and Normalize.
    /// </summary>
    public static AccountGroupIcon FromStoredValue(int? value) =>
        value.HasValue
            ? Normalize((AccountGroupIcon)value.Value)
            : AccountGroupIcon.PeopleLink;

    /// <summary>
    /// Some labels differ from the value names. For example, Briefcase shows the work label and
    /// Cart shows the shopping label.
    /// </summary>
    public static string GetDisplayName(AccountGroupIcon icon) => Normalize(icon) switch
    {
        AccountGroupIcon.People => Translator.AccountGroupIcon_People,
        AccountGroupIcon.PeopleTeam => Translator.AccountGroupIcon_Team,
        AccountGroupIcon.Briefcase => Translator.AccountGroupIcon_Work,
        AccountGroupIcon.Home => Translator.AccountGroupIcon_Home,
        AccountGroupIcon.Heart => Translator.AccountGroupIcon_Heart,
        AccountGroupIcon.Globe => Translator.AccountGroupIcon_Globe,
        AccountGroupIcon.Star => Translator.AccountGroupIcon_Star,
        AccountGroupIcon.Shield => Translator.AccountGroupIcon_Shield,
        AccountGroupIcon.Cart => Translator.AccountGroupIcon_Shopping,
        AccountGroupIcon.Airplane => Translator.AccountGroupIcon_Travel,
        AccountGroupIcon.Tag => Translator.AccountGroupIcon_Tag,
        AccountGroupIcon.Folder => Translator.AccountGroupIcon_Folder,
        AccountGroupIcon.Mail => Translator.AccountGroupIcon_Mail,
        AccountGroupIcon.Lightbulb => Translator.AccountGroupIcon_Ideas,
        _ => Translator.AccountGroupIcon_LinkedPeople
    };
}
