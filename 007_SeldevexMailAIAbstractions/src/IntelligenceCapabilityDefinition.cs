/*
 * Pairs a capability with its trigger, exact payload CLR type and schema version; CapabilityId
 * derives the stored identifier from the capability.
 */
using System;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// A single registry entry.
/// </summary>
public sealed record IntelligenceCapabilityDefinition(
    IntelligenceCapability Capability,
    IntelligenceCapabilityTrigger Trigger,
    Type PayloadType,
    int PayloadSchemaVersion = 1)
{
    public string CapabilityId => IntelligenceCapabilityIds.GetStorageId(Capability);
}
