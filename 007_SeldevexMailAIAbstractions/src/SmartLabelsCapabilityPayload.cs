using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Typed payload for the smart labels capability.
/// </summary>
public sealed record SmartLabelsCapabilityPayload(
    [property: JsonPropertyName("labels")] IReadOnlyList<MailSmartLabel> Labels) : IIntelligenceCapabilityPayload;
