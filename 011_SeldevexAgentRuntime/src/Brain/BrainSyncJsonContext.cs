using System.Text.Json.Serialization;

namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// Source-generated JSON context for brain sync state.
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, UseStringEnumConverter = true, PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(BrainSync.SyncState))]
[JsonSerializable(typeof(BrainKeyParameters))]
internal sealed partial class BrainSyncJsonContext : JsonSerializerContext
{
}
