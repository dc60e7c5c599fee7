using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Serialized as the camelCase names below, so renaming a member or reordering leaves JSON
/// unchanged; changing a name string breaks stored data.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<IntelligenceCapability>))]
public enum IntelligenceCapability
{
    [JsonStringEnumMemberName("smartLabels")]
    SmartLabels,

    [JsonStringEnumMemberName("similarMessages")]
    SimilarMessages,

    [JsonStringEnumMemberName("briefingFact")]
    BriefingFact,

    [JsonStringEnumMemberName("briefingHeadline")]
    BriefingHeadline,

    [JsonStringEnumMemberName("suggestedReplies")]
    SuggestedReplies
}
