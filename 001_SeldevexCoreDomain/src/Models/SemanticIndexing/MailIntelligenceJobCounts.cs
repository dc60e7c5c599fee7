/*
 * Two enums: the intelligence state of one message, and the status of an intelligence job,
 * including a quota pause and cancellation.
 */
namespace Seldevex.Core.Domain.Models.SemanticIndexing;

public enum MailMessageIntelligenceState
{
    NotProcessed,
    Queued,
    Processing,
    Processed,
    Failed,
    Unsupported
}

public enum MailIntelligenceJobStatus
{
    Idle,
    Calculating,
    Uploading,
    Waiting,
    Downloading,
    PausedForQuota,
    Completed,
    Failed,
    Cancelled
}
