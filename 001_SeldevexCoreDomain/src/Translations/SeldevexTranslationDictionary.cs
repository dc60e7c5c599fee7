using System.Collections.Generic;
using System.Text.Json;

namespace Seldevex.Core.Domain.Translations;

/// <summary>
/// The texts of the user interface, read from the English resource that ships in this assembly.
/// A key the resource does not hold comes back as the key itself, so a missing text shows its key
/// in the one place that reads it and breaks nothing else.
/// </summary>
public class SeldevexTranslationDictionary
{
    private const string ResourceName = "Seldevex.Core.Domain.Translations.en_US.json";

    private readonly Dictionary<string, string> _texts = new();

    public SeldevexTranslationDictionary()
    {
        using var stream = typeof(SeldevexTranslationDictionary).Assembly.GetManifestResourceStream(ResourceName);
        using var document = JsonDocument.Parse(stream);

        foreach (var entry in document.RootElement.EnumerateObject())
            _texts[entry.Name] = entry.Value.GetString();
    }

    public string GetTranslatedString(string key)
        => key is not null && _texts.TryGetValue(key, out var text) ? text : key;
}
