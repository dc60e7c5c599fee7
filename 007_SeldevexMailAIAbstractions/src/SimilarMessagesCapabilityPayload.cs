using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Typed payload for the similar messages capability: remote ids of the related messages.
/// </summary>
public sealed record SimilarMessagesCapabilityPayload(
    [property: JsonPropertyName("messageIds")] IReadOnlyList<string> RemoteMessageIds) : IIntelligenceCapabilityPayload;
