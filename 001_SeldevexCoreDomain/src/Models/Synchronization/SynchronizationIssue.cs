using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Synchronization;

/// <summary>
/// One failure a synchronization run reports: where it happened, how bad it is and its message.
/// </summary>
public sealed class SynchronizationIssue
{
    public string Source { get; init; }
    public string Subject { get; init; }
    public string Message { get; init; }
    public SynchronizerErrorSeverity Severity { get; init; }
    public SynchronizerErrorCategory Category { get; init; }

    /// <summary>
    /// The issue of an exception; null for a cancellation, which is no failure.
    /// </summary>
    public static SynchronizationIssue FromException(Exception exception, string source, SynchronizerErrorSeverity severity, SynchronizerErrorCategory category, string subject)
        => exception is null or OperationCanceledException
            ? null
            : new SynchronizationIssue { Source = source, Subject = subject, Message = exception.Message, Severity = severity, Category = category };
}
