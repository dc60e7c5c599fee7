namespace Seldevex.Core.Domain.Misc;

/// <summary>
/// The colours the app gives calendars and task lists.
/// </summary>
public static class ColorPalette
{
    private static readonly string[] Colors =
    [
        "#0078D4", "#E74856", "#10893E", "#FF8C00", "#8764B8", "#00B7C3",
        "#C239B3", "#7A7574", "#CA5010", "#498205", "#0063B1", "#B146C2"
    ];

    /// <summary>
    /// The first palette colour none of <paramref name="usedColors"/> holds (compared ignoring case); when every one is
    /// taken, the least used one, earliest in the palette on a tie.
    /// </summary>
    public static string GetDistinctColor(IEnumerable<string> usedColors)
    {
        var counts = (usedColors ?? [])
            .Where(color => !string.IsNullOrWhiteSpace(color))
            .GroupBy(color => color.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.Count(), StringComparer.OrdinalIgnoreCase);

        return Colors.OrderBy(color => counts.GetValueOrDefault(color)).First();
    }
}
