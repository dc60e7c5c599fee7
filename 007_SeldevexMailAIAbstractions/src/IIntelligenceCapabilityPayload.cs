namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Marker for the typed payload of an intelligence capability.
/// </summary>
public interface IIntelligenceCapabilityPayload;
