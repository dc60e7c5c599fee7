namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Each processor handles one capability, named by its descriptor, over a batch of messages.
/// </summary>
public interface IIntelligenceCapabilityProcessor
{
    IntelligenceCapabilityDescriptor Descriptor { get; }

    Task<IReadOnlyList<IntelligenceArtifact>> ProcessAsync(
        IntelligenceProcessingContext context,
        IReadOnlyList<MailIntelligenceInput> messages,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// A provider advertises its capabilities and produces results for the whole batch in one call.
/// </summary>
public interface IMailIntelligenceProvider
{
    IReadOnlyList<IntelligenceCapabilityDescriptor> Capabilities { get; }

    Task<IntelligenceGenerationResult> GenerateAsync(
        IntelligenceProcessingContext context,
        IReadOnlyList<MailIntelligenceInput> messages,
        CancellationToken cancellationToken = default);
}
