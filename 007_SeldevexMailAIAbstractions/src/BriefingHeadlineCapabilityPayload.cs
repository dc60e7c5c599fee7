using System;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Typed payload for the intelligence briefing headline capability.
/// </summary>
public sealed record BriefingHeadlineCapabilityPayload(
    [property: JsonPropertyName("briefingId")] Guid BriefingId,
    [property: JsonPropertyName("headline")] string Headline) : IIntelligenceCapabilityPayload;
