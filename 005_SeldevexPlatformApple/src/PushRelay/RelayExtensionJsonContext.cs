using System.Text.Json.Serialization;

namespace Seldevex.Platform.Apple.PushRelay;

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(RelayExtensionAccount))]
[JsonSerializable(typeof(RelayNotifiedMarker))]
public sealed partial class RelayExtensionJsonContext : JsonSerializerContext;
