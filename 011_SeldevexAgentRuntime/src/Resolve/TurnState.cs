using System;
using System.Collections.Generic;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// Mutable state threaded through the steps of one turn.
/// </summary>
public sealed class TurnState
{
    public required AgentRequest Request { get; init; }
    public required AssistantReading Reading { get; init; }
    public required DateTime StartedAt { get; init; }

    /// <summary>
    /// Answers to clarifications, keyed by path with case-sensitive ordinal comparison.
    /// </summary>
    public Dictionary<string, ClarificationAnswer> Answers { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// At most one clarification waits at a time, stored with the path its answer will fill.
    /// </summary>
    public (string Path, Clarification Clarification)? Pending { get; set; }
    public int ClarificationsRaised { get; set; }

    /// <summary>
    /// Recipients found so far, keyed with case-sensitive ordinal comparison, so keys differing
    /// only in case stay separate.
    /// </summary>
    public Dictionary<string, List<Recipient>> People { get; } = new(StringComparer.Ordinal);
    public List<LearnedEntry> Learned { get; } = [];
    public List<BrainProposal> Proposals { get; } = [];
    public List<string> Forget { get; } = [];
    public List<AgentMessageKind> MemoryMessages { get; } = [];
    public List<PendingCompose> Composes { get; } = [];
}
