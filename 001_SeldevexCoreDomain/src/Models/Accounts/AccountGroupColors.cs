/*
 * Holds a fixed palette of twenty named accent colors and resolves keys against it. Each entry
 * carries a key plus two hex strings. Find is the one lookup behind Normalize, GetDisplayName and
 * GetHex. It matches keys case-insensitively and returns null for blank or unknown keys. So the
 * other three handle bad input the same way: no key, a default label, or no hex.
 */
using System.Linq;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Named palette of accent colors available for account groups.
/// </summary>
public static class AccountGroupColors
{
    /// <summary>
    /// Find returns the first entry whose key matches ignoring case. Keys must therefore stay
    /// distinct ignoring case, or later duplicates can never be reached.
    /// </summary>
    public static AccountGroupColor[] All { get; } =
    [
        new AccountGroupColor("Red", "#B91C1C", "#F87171"),
        new AccountGroupColor("Orange", "#C2410C", "#FB923C"),
        new AccountGroupColor("Amber", "#B45309", "#FBBF24"),
        new AccountGroupColor("Gold", "#946200", "#FACC15"),
        new AccountGroupColor("Olive", "#626A1C", "#C5CB7A"),
        new AccountGroupColor("Lime", "#4D7C0F", "#A3E635"),
        new AccountGroupColor("Green", "#15803D", "#4ADE80"),
        new AccountGroupColor("Emerald", "#047857", "#34D399"),
        new AccountGroupColor("Teal", "#0F766E", "#2DD4BF"),
        new AccountGroupColor("Cyan", "#0E7490", "#22D3EE"),
        new AccountGroupColor("Sky", "#0369A1", "#38BDF8"),
        new AccountGroupColor("Blue", "#1D4ED8", "#60A5FA"),
        new AccountGroupColor("Indigo", "#4338CA", "#818CF8"),
        new AccountGroupColor("Violet", "#6D28D9", "#A78BFA"),
        new AccountGroupColor("Purple", "#7E22CE", "#C084FC"),
        new AccountGroupColor("Magenta", "#A21CAF", "#E879F9"),
        new AccountGroupColor("Pink", "#BE185D", "#F472B6"),
        new AccountGroupColor("Rose", "#BE123C", "#FB7185"),
        new AccountGroupColor("Brown", "#7C4A2D", "#D6A27C"),
        new AccountGroupColor("Slate", "#475569", "#94A3B8")
    ];

    /// <summary>
    /// Matching is ordinal and ignores case but does no trimming. For example, "sky" finds the Sky
    /// entry, while " Sky" with a leading space returns null.
    /// </summary>
    public static AccountGroupColor Find(string key) =>
        string.IsNullOrWhiteSpace(key)
            ? null
            : All.FirstOrDefault(color => string.Equals(color.Key, key, System.StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Returns the palette's own casing, so "tEAL" becomes "Teal". Unknown or blank keys give null,
    /// which lets a caller store one consistent spelling or clear the value.
    /// </summary>
    public static string Normalize(string key) => Find(key)?.Key;

    /// <summary>
    /// The switch runs on the canonical key from Find, so any casing of a known key reaches its
    /// translation. Blank and unknown keys fall to the default label instead of null. A color added
    /// to All without a case here also shows the default label.
    /// </summary>
    public static string GetDisplayName(string key) =>
        Find(key)?.Key switch
        {
            "Red" => Translator.AccountGroupColor_Red,
            "Orange" => Translator.AccountGroupColor_Orange,
            "Amber" => Translator.AccountGroupColor_Amber,
            "Gold" => Translator.AccountGroupColor_Gold,
            "Olive" => Translator.AccountGroupColor_Olive,
            "Lime" => Translator.AccountGroupColor_Lime,
            "Green" => Translator.AccountGroupColor_Green,
            "Emerald" => Translator.AccountGroupColor_Emerald,
            "Teal" => Translator.AccountGroupColor_Teal,
            "Cyan" => Translator.AccountGroupColor_Cyan,
            "Sky" => Translator.AccountGroupColor_Sky,
            "Blue" => Translator.AccountGroupColor_Blue,
            "Indigo" => Translator.AccountGroupColor_Indigo,
            "Violet" => Translator.AccountGroupColor_Violet,
            "Purple" => Translator.AccountGroupColor_Purple,
            "Magenta" => Translator.AccountGroupColor_Magenta,
            "Pink" => Translator.AccountGroupColor_Pink,
            "Rose" => Translator.AccountGroupColor_Rose,
            "Brown" => Translator.AccountGroupColor_Brown,
            "Slate" => Translator.AccountGroupColor_Slate,
            _ => Translator.AccountGroupColor_Default
        };

    public static string GetHex(string key, bool isDarkTheme)
    {
        // A null result here means the key is blank or not in the palette, and the caller gets
        // null to pick its own fallback.
        var color = Find(key);
        if (color == null) return null;
        return isDarkTheme ? color.DarkHex : color.LightHex;
    }
}
