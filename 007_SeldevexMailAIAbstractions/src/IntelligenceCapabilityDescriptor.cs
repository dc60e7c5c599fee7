using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.Abstractions;

public sealed class IntelligenceCapabilityDescriptor
{
    public required IntelligenceCapability Capability { get; init; }

    /// <summary>
    /// Derived on every read from Capability, so it always matches the storage id table and throws
    /// for a capability that table does not map.
    /// </summary>
    public string CapabilityId => IntelligenceCapabilityIds.GetStorageId(Capability);

    public required int GenerationVersion { get; init; }

    public required int PayloadSchemaVersion { get; init; }

    public required bool RequiresContent { get; init; }

    public required IntelligenceCapabilityTrigger Trigger { get; init; }
}
