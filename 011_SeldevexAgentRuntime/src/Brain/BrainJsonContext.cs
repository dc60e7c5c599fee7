namespace Seldevex.Agent.Runtime.Brain
{
    using global::System.Text.Json.Serialization;

    [JsonSourceGenerationOptions(PropertyNameCaseInsensitive = true, UseStringEnumConverter = true, WriteIndented = false, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonSerializable(typeof(global::Seldevex.Agent.Runtime.Brain.BrainDocument))]
    public sealed partial class BrainJsonContext : JsonSerializerContext
    {
    }
}
