/*
 * Checks Translator text lookup. It covers formatted strings from the English resource, generated
 * properties keyed by their own names, the key echoed back for an unknown entry, and that each
 * public static string property of Translator has an entry in the embedded English JSON resource.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Seldevex.Core.Domain.Models.Calendar;
using Xunit;

namespace Seldevex.Core.Domain.Tests;

public class TranslatorTests
{
    [Fact]
    public void Text_comes_from_the_English_resource_with_its_placeholders_filled()
        => Assert.Equal("3 more events on Friday, 18 December 2026",
            CalendarItemOverflow.FormatAccessibleName(3, new DateOnly(2026, 12, 18), CultureInfo.InvariantCulture));

    [Fact]
    public void Generated_partial_property_reads_the_key_of_its_own_name()
        => Assert.Equal("Images only", Translator.RemoteContentRules_PolicyImagesOnly);

    [Fact]
    public void Key_the_resource_does_not_hold_comes_back_as_the_key()
        => Assert.Equal("No_Such_Key", Translator.GetTranslatedString("No_Such_Key"));

    [Fact]
    public void Every_Translator_property_has_a_text_in_the_English_resource()
    {
        // The resource name must match the embedded file exactly, otherwise the stream is null and
        // parsing fails.
        using var stream = typeof(Translator).Assembly.GetManifestResourceStream("Seldevex.Core.Domain.Translations.en_US.json")!;
        using var json = JsonDocument.Parse(stream);
        // Only the top-level property names are collected; the text values themselves are not
        // checked here.
        var keys = json.RootElement.EnumerateObject().Select(entry => entry.Name).ToHashSet();

        var missing = typeof(Translator).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(property => property.PropertyType == typeof(string) && !keys.Contains(property.Name))
            .Select(property => property.Name);

        Assert.Empty(missing);
    }
}
