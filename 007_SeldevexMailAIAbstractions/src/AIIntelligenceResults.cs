using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// JSON names are fixed by the generated batch shape; the message id arrives as "messageId". Only
/// three capabilities appear here.
/// </summary>
public sealed record GeneratedMessageIntelligence(
    [property: JsonPropertyName("messageId")] string RemoteMessageId,
    [property: JsonPropertyName("smartLabels")] SmartLabelsCapabilityPayload? SmartLabels,
    [property: JsonPropertyName("briefingFact")] BriefingFactCapabilityPayload? BriefingFact,
    [property: JsonPropertyName("briefingHeadline")] BriefingHeadlineCapabilityPayload? BriefingHeadline
);

public sealed record GeneratedMessageIntelligenceBatch(
    [property: JsonPropertyName("messages")] IReadOnlyList<GeneratedMessageIntelligence> Messages);
