using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Typed payload for the suggested replies capability.
/// </summary>
public sealed record SuggestedRepliesCapabilityPayload(
	[property: JsonPropertyName("suggestions")] IReadOnlyList<SuggestedReply> Suggestions) : IIntelligenceCapabilityPayload;

/// <summary>
/// A single suggested reply with its tone classification.
/// </summary>
public sealed record SuggestedReply(
	[property: JsonPropertyName("text")] string Text,
	[property: JsonPropertyName("tone")] string Tone);
