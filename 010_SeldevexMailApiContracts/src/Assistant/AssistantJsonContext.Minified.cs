using System.Text.Json;
using System.Text.Json.Serialization;
namespace Seldevex.Mail.Api.Contracts.Assistant {
[JsonSourceGenerationOptions(PropertyNamingPolicy=JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition=JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter=true, PropertyNameCaseInsensitive=true, WriteIndented=false)]
[JsonSerializable(typeof(AssistantReadRequest))][JsonSerializable(typeof(AssistantReading))][JsonSerializable(typeof(AssistantClientFrame))][JsonSerializable(typeof(AssistantServerFrame))][JsonSerializable(typeof(AssistantComposeRequest))][JsonSerializable(typeof(AssistantComposeResult))]
public sealed partial class AssistantJsonContext : JsonSerializerContext {}
}
