using System.Text.Json;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// One message as handed to analysis; string members default to empty rather than null.
/// </summary>
public sealed class MailIntelligenceInput
{
    public required string RemoteMessageId { get; init; }

    public required string ContentHash { get; init; }

    public DateTimeOffset OccurredAtUtc { get; init; }

    public string Subject { get; init; } = string.Empty;

    public string Sender { get; init; } = string.Empty;

    public string Body { get; init; } = string.Empty;

    public bool IsOutgoing { get; init; }

    public bool IsDirectRecipient { get; init; }

    /// <summary>
    /// Defaults to "normal" when the provider gives no importance.
    /// </summary>
    public string ProviderImportance { get; init; } = "normal";

    public IReadOnlyList<string> RemoteFolderIds { get; init; } = [];

    public bool HasLaterOutgoingReply { get; init; }
}

public sealed class IntelligenceProcessingContext
{
    public required Guid SeldevexUserId { get; init; }

    public required Guid MailboxId { get; init; }

    public required Guid RequestId { get; init; }

    public required IReadOnlySet<IntelligenceCapability> RequestedCapabilities { get; init; }

    public string Language { get; init; } = "en";
}

/// <summary>
/// MaxStorageSizeBytes is the quota for this user's mailbox, compared against artifact
/// StorageSizeBytes.
/// </summary>
public sealed record IntelligenceMailboxScope(Guid SeldevexUserId, Guid MailboxId, long MaxStorageSizeBytes);

/// <summary>
/// FailedMessageIds lists messages that produced no artifacts, so a batch can partly succeed.
/// </summary>
public sealed record IntelligenceGenerationResult(
    IReadOnlyList<IntelligenceArtifact> Artifacts,
    IReadOnlyList<string> FailedMessageIds);

/// <summary>
/// Stored result of one capability for one message, keyed by message id, content hash and
/// capability id.
/// </summary>
public sealed class IntelligenceArtifact
{
    public required string RemoteMessageId { get; init; }

    public required string ContentHash { get; init; }

    public required string CapabilityId { get; init; }

    public required int GenerationVersion { get; init; }

    public required int PayloadSchemaVersion { get; init; }

    public long ArtifactRevision { get; init; }

    public DateTimeOffset GeneratedAtUtc { get; init; }

    public bool IsDeleted { get; init; }

    public double? Confidence { get; init; }

    public required JsonElement Payload { get; init; }

    public long StorageSizeBytes { get; init; }
}
