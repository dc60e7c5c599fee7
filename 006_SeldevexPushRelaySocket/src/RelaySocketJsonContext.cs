using System.Text.Json;
using System.Text.Json.Serialization;

namespace Seldevex.PushRelay.Socket;

/// <summary>Source-generated JSON metadata for the relay socket's payloads.</summary>
[JsonSerializable(typeof(Dictionary<string, JsonElement>))]
public sealed partial class RelaySocketJsonContext : JsonSerializerContext;
