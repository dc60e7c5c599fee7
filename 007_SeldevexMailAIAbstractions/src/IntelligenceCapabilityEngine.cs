/*
 * Holds a fixed registry of five capabilities, keyed both by enum value and by ordinal storage id,
 * and uses it to turn typed payloads into stored IntelligenceArtifact records and back.
 * CreateArtifact checks the payload type and stamps the registered schema version.
 * CreateSynchronizationArtifacts fans one combined generation result out into one artifact per
 * requested capability. DeserializePayload rejects deleted artifacts and schema versions outside
 * the registered range. ProjectMessages folds an artifact history into one MessageIntelligence per
 * message by keeping the highest revision per capability and dropping deletions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Internal registry connecting stable capability identifiers, trigger policy, payload schemas, and projection.
/// </summary>
public static class IntelligenceCapabilityEngine
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads.
    /// AllowOutOfOrderMetadataProperties lets polymorphic type discriminators appear anywhere in an
    /// object, not only first.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        AllowOutOfOrderMetadataProperties = true
    };

    /// <summary>
    /// BriefingFact is at schema version 2 and the others at 1. EnsureReadableArtifact accepts
    /// stored versions from 1 up to the number registered here, so raising a version keeps older
    /// artifacts readable.
    /// </summary>
    private static readonly IReadOnlyDictionary<IntelligenceCapability, IntelligenceCapabilityDefinition> DefinitionsByCapability =
        new Dictionary<IntelligenceCapability, IntelligenceCapabilityDefinition>
        {
            [IntelligenceCapability.SmartLabels] = Define<SmartLabelsCapabilityPayload>(IntelligenceCapability.SmartLabels, IntelligenceCapabilityTrigger.Synchronization, payloadSchemaVersion: 1),
            [IntelligenceCapability.SimilarMessages] = Define<SimilarMessagesCapabilityPayload>(IntelligenceCapability.SimilarMessages, IntelligenceCapabilityTrigger.OnDemand, payloadSchemaVersion: 1),
            [IntelligenceCapability.BriefingFact] = Define<BriefingFactCapabilityPayload>(IntelligenceCapability.BriefingFact, IntelligenceCapabilityTrigger.Synchronization, payloadSchemaVersion: 2),
            [IntelligenceCapability.BriefingHeadline] = Define<BriefingHeadlineCapabilityPayload>(IntelligenceCapability.BriefingHeadline, IntelligenceCapabilityTrigger.Synchronization, payloadSchemaVersion: 1),
            [IntelligenceCapability.SuggestedReplies] = Define<SuggestedRepliesCapabilityPayload>(IntelligenceCapability.SuggestedReplies, IntelligenceCapabilityTrigger.OnDemand, payloadSchemaVersion: 1)
        };

    /// <summary>
    /// Built from the values, so two capabilities mapping to the same storage id would make
    /// ToDictionary throw during type initialization.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, IntelligenceCapabilityDefinition> DefinitionsById =
        DefinitionsByCapability.Values.ToDictionary(
            static definition => definition.CapabilityId,
            StringComparer.Ordinal);

    /// <summary>
    /// Builds a fresh collection on each access, so callers cannot alter the registry through it.
    /// </summary>
    public static IReadOnlyCollection<IntelligenceCapabilityDefinition> Definitions => [.. DefinitionsByCapability.Values];

    public static IntelligenceCapabilityDefinition GetDefinition(IntelligenceCapability capability)
    {
        if (!DefinitionsByCapability.TryGetValue(capability, out var definition))
        {
            throw new ArgumentOutOfRangeException(nameof(capability));
        }

        return definition;
    }

    /// <summary>
    /// Lookup is ordinal and case-sensitive. On a miss, definition is null despite the non-nullable
    /// signature.
    /// </summary>
    public static bool TryGetDefinition(string capabilityId, out IntelligenceCapabilityDefinition definition)
        => DefinitionsById.TryGetValue(capabilityId, out definition!);

    /// <summary>
    /// TPayload must equal the registered PayloadType exactly, so a subtype or the interface type
    /// fails even if it would serialize. ArtifactRevision and IsDeleted are not set here.
    /// </summary>
    public static IntelligenceArtifact CreateArtifact<TPayload>(
        IntelligenceCapability capability,
        string remoteMessageId,
        string contentHash,
        TPayload payload,
        int generationVersion,
        DateTimeOffset generatedAtUtc,
        double? confidence = null)
        where TPayload : IIntelligenceCapabilityPayload
    {
        var definition = GetDefinition(capability);
        EnsurePayloadType<TPayload>(definition);

        return new IntelligenceArtifact
        {
            RemoteMessageId = remoteMessageId,
            ContentHash = contentHash,
            CapabilityId = definition.CapabilityId,
            GenerationVersion = generationVersion,
            PayloadSchemaVersion = definition.PayloadSchemaVersion,
            GeneratedAtUtc = generatedAtUtc,
            Confidence = confidence,
            Payload = JsonSerializer.SerializeToElement(payload, SerializerOptions)
        };
    }

    /// <summary>
    /// The artifact's own CapabilityId selects the definition, and the caller's TPayload must match
    /// it. The checks run in order: registered id, payload type, not deleted, schema range. A JSON
    /// null payload then throws.
    /// </summary>
    public static TPayload DeserializePayload<TPayload>(IntelligenceArtifact artifact)
        where TPayload : IIntelligenceCapabilityPayload
    {
        if (!TryGetDefinition(artifact.CapabilityId, out var definition))
        {
            throw new NotSupportedException($"Capability '{artifact.CapabilityId}' is not registered.");
        }

        EnsurePayloadType<TPayload>(definition);
        EnsureReadableArtifact(artifact, definition);

        return JsonSerializer.Deserialize<TPayload>(artifact.Payload, SerializerOptions)
            ?? throw new JsonException($"Capability '{artifact.CapabilityId}' returned an empty payload.");
    }

    /// <summary>
    /// Only Synchronization-triggered capabilities are accepted, so requesting SimilarMessages or
    /// SuggestedReplies throws. A requested capability whose payload on generated is null throws
    /// JsonException, so the call either returns one artifact per request or fails.
    /// </summary>
    public static IReadOnlyList<IntelligenceArtifact> CreateSynchronizationArtifacts(
        GeneratedMessageIntelligence generated,
        string contentHash,
        IReadOnlySet<IntelligenceCapability> requestedCapabilities,
        int generationVersion,
        DateTimeOffset generatedAtUtc)
    {
        ArgumentNullException.ThrowIfNull(generated);
        ArgumentNullException.ThrowIfNull(requestedCapabilities);

        var artifacts = new List<IntelligenceArtifact>(requestedCapabilities.Count);

        // Ordering by enum value gives a stable output order whatever the set's iteration order.
        foreach (var capability in requestedCapabilities.Order())
        {
            var definition = GetDefinition(capability);
            if (definition.Trigger != IntelligenceCapabilityTrigger.Synchronization)
            {
                throw new ArgumentException(
                    $"Capability '{definition.CapabilityId}' is on-demand and cannot be created from synchronization output.",
                    nameof(requestedCapabilities));
            }

            // Every synchronization-triggered capability in the registry needs a branch here. One
            // without a branch reaches the default and throws.
            artifacts.Add(capability switch
            {
                IntelligenceCapability.SmartLabels => CreateRequiredArtifact(capability, generated.RemoteMessageId, contentHash, generated.SmartLabels, generationVersion, generatedAtUtc),
                IntelligenceCapability.BriefingFact => CreateRequiredArtifact(capability, generated.RemoteMessageId, contentHash, generated.BriefingFact, generationVersion, generatedAtUtc),
                IntelligenceCapability.BriefingHeadline => CreateRequiredArtifact(capability, generated.RemoteMessageId, contentHash, generated.BriefingHeadline, generationVersion, generatedAtUtc),
                _ => throw new ArgumentOutOfRangeException(nameof(requestedCapabilities))
            });
        }

        return artifacts;
    }

    public static IReadOnlyList<MessageIntelligence> ProjectMessages(IEnumerable<IntelligenceArtifact> artifacts)
    {
        ArgumentNullException.ThrowIfNull(artifacts);

        // Unregistered ids are skipped, not fatal. Per message and capability, only the highest
        // ArtifactRevision survives, and if it is a deletion the capability is absent even when
        // older live revisions exist. For example, smart-label revisions 1 (live) and 2 (deleted)
        // yield no smart labels. A message whose every capability is deleted drops out of the
        // result.
        return artifacts
            .Where(artifact => TryGetDefinition(artifact.CapabilityId, out _))
            .GroupBy(static artifact => (artifact.RemoteMessageId, artifact.CapabilityId))
            .Select(static group => group.MaxBy(static artifact => artifact.ArtifactRevision)!)
            .Where(static artifact => !artifact.IsDeleted)
            .GroupBy(static artifact => artifact.RemoteMessageId, StringComparer.Ordinal)
            .Select(ProjectMessage)
            .OrderBy(static message => message.RemoteMessageId, StringComparer.Ordinal)
            .ToArray();
    }

    /// <summary>
    /// Receives already deduplicated live artifacts, so the inner grouping normally holds one per
    /// capability. A slot is null when its capability has no artifact.
    /// </summary>
    private static MessageIntelligence ProjectMessage(IGrouping<string, IntelligenceArtifact> artifacts)
    {
        var active = artifacts
            .GroupBy(static artifact => artifact.CapabilityId, StringComparer.Ordinal)
            .ToDictionary(
                static group => group.Key,
                static group => group.MaxBy(static artifact => artifact.ArtifactRevision)!,
                StringComparer.Ordinal);

        return new MessageIntelligence(
            artifacts.Key,
            Read<SmartLabelsCapabilityPayload>(active, IntelligenceCapability.SmartLabels),
            Read<SimilarMessagesCapabilityPayload>(active, IntelligenceCapability.SimilarMessages),
            Read<BriefingFactCapabilityPayload>(active, IntelligenceCapability.BriefingFact),
            Read<BriefingHeadlineCapabilityPayload>(active, IntelligenceCapability.BriefingHeadline),
            Read<SuggestedRepliesCapabilityPayload>(active, IntelligenceCapability.SuggestedReplies));
    }

    /// <summary>
    /// A present artifact is fully validated, so one unreadable schema version makes the whole
    /// projection throw instead of skipping that message.
    /// </summary>
    private static TPayload? Read<TPayload>(IReadOnlyDictionary<string, IntelligenceArtifact> artifacts, IntelligenceCapability capability)
        where TPayload : class, IIntelligenceCapabilityPayload
    {
        var key = IntelligenceCapabilityIds.GetStorageId(capability);
        return artifacts.TryGetValue(key, out var artifact)
            ? DeserializePayload<TPayload>(artifact)
            : null;
    }

    private static IntelligenceCapabilityDefinition Define<TPayload>(
        IntelligenceCapability capability,
        IntelligenceCapabilityTrigger trigger,
        int payloadSchemaVersion = 1)
        where TPayload : IIntelligenceCapabilityPayload
        => new(capability, trigger, typeof(TPayload), payloadSchemaVersion);

    /// <summary>
    /// Turns a missing part of the combined model output into a JsonException instead of storing an
    /// empty artifact. No confidence is passed.
    /// </summary>
    private static IntelligenceArtifact CreateRequiredArtifact<TPayload>(
        IntelligenceCapability capability,
        string remoteMessageId,
        string contentHash,
        TPayload? payload,
        int generationVersion,
        DateTimeOffset generatedAtUtc)
        where TPayload : class, IIntelligenceCapabilityPayload
        => CreateArtifact(capability, remoteMessageId, contentHash, payload ?? throw new JsonException(
            $"Combined model output omitted required capability '{IntelligenceCapabilityIds.GetStorageId(capability)}'."),
            generationVersion, generatedAtUtc);

    private static void EnsurePayloadType<TPayload>(IntelligenceCapabilityDefinition definition)
    {
        if (definition.PayloadType != typeof(TPayload))
        {
            throw new ArgumentException($"Capability '{definition.CapabilityId}' requires payload type '{definition.PayloadType.Name}', not '{typeof(TPayload).Name}'.");
        }
    }

    private static void EnsureReadableArtifact(IntelligenceArtifact artifact, IntelligenceCapabilityDefinition definition)
    {
        if (artifact.IsDeleted)
        {
            throw new InvalidOperationException($"Deleted capability '{artifact.CapabilityId}' has no readable payload.");
        }

        // Zero, negative, or above the registered latest is rejected. For example, a BriefingFact
        // stored at version 1 passes under registered version 2.
        if (artifact.PayloadSchemaVersion is < 1 || artifact.PayloadSchemaVersion > definition.PayloadSchemaVersion)
        {
            throw new NotSupportedException($"Capability '{artifact.CapabilityId}' uses unsupported payload schema {artifact.PayloadSchemaVersion}; the latest readable schema is {definition.PayloadSchemaVersion}.");
        }
    }
}
