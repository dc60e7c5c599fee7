using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Written as the names below; changing a name string breaks JSON already written.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<IntelligenceCapabilityTrigger>))]
public enum IntelligenceCapabilityTrigger
{
    [JsonStringEnumMemberName("synchronization")]
    Synchronization,

    [JsonStringEnumMemberName("onDemand")]
    OnDemand
}
