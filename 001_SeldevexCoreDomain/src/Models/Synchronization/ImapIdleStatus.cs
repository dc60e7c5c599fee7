using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Synchronization;

/// <summary>
/// Latest IMAP IDLE state, with the reason and time of its last change.
/// </summary>
public sealed record ImapIdleStatus(ImapIdleState State, string Reason, DateTimeOffset ChangedUtc)
{
    /// <summary>
    /// One shared instance, where DateTimeOffset.MinValue as ChangedUtc marks that no IDLE change
    /// was ever recorded.
    /// </summary>
    public static ImapIdleStatus NeverStarted { get; } = new(ImapIdleState.Stopped, "not started", DateTimeOffset.MinValue);
}
