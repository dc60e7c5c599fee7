using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;

namespace Seldevex.Agent.Runtime.Session;

/// <summary>
/// Result of one <see cref="AgentSession.HandleAsync"/> turn. It is the single
/// bridge from what the agent decided to what the user is shown; the session
/// produces exactly one per call.
///
/// Three outcomes, plus a benign nothing:
/// <list type="bullet">
/// <item><description>
/// <see cref="Clarify"/> — plan propagation stopped on a question the user must
/// answer (a level-3 or level-4 failure). The question card comes from the
/// clarifier's template text (SPEC "Clarification — copy that doesn't kill
/// trust"), and the <see cref="ResolvedPlanDraft"/> is retained so the follow-up
/// answer can re-resolve rather than restarting from nothing.
/// </description></item>
/// <item><description>
/// <see cref="Plan"/> — everything resolved and compiled; carries the
/// <see cref="ResolvedPlan"/> the host stores and the confirmation shell summarises
/// on gate-1. The session never touches UI.
/// </description></item>
/// <item><description>
/// <see cref="Message"/> — the request can't become a plan (or there was nothing
/// to do): stand-by wording, a greeting, a microcopy rarity, or a benign no-op.
/// Carries closed wording tokens only — the host expands them (SPEC rule 3); the
/// session never phrases for the user.
/// </description></item>
/// </list>
///
/// Per-step execution results are NOT here: they stream on <c>IAsyncEnumerable</c>
/// after the host confirms, where their consumer lives.
/// </summary>
public abstract record AgentTurn
{
    /// <summary>
    /// Ask the user something before any side effects: plan propagation stopped on
    /// a level-3/4 failure (SPEC Rule 8). The session never phrases the question —
    /// it carries the clarifier's structured question; the host localises it
    /// (SPEC rule 3). The partial <see cref="ResolvedPlanDraft"/> is retained so
    /// the follow-up answer can be merged instead of restarting.
    /// </summary>
    public sealed record Clarify(Clarification Clarification, ResolvedPlanDraft Partial) : AgentTurn;

    /// <summary>
    /// Everything is resolved and compiled. The host stores the plan and hands it
    /// to the confirmation shell; progress and per-step outcomes arrive later on
    /// <c>AgentSession.ExecuteAsync</c>'s stream.
    /// </summary>
    public sealed record Plan(ResolvedPlan Resolved) : AgentTurn;

    /// <summary>
    /// No plan could be built — or there is nothing to do — and instead of
    /// a stand-by notice, the agent answered. The kind carries what the user
    /// is shown; the host only renders it (SPEC rule 3): <see cref="AgentMessageKind"/>
    /// doc lists the shapes. A <c>null</c> <paramref name="Gloss"/> (the
    /// default) means the kind's own wording; non-null is the agent's phrase.
    /// </summary>
    public sealed record Message(
        AgentMessageKind Kind,
        string? Gloss,
        IReadOnlyList<AgentFollowUp> FollowUps) : AgentTurn
    {
        /// <summary>
        /// Convenience form for the common case with no follow-ups: it chains to the primary
        /// constructor with an empty list, so FollowUps is never null on a turn built this way.
        /// Leaving out gloss keeps it null, which means the kind's own wording is shown rather than
        /// an agent phrase.
        /// </summary>
        public Message(AgentMessageKind kind, string? gloss = null)
            : this(kind, gloss, Array.Empty<AgentFollowUp>())
        {
        }
    }

    /// <summary>
    /// Benign no-op: the planner produced zero steps (SPEC Prompt 6 Rule 0). Turned
    /// into a stand-by notice by the host, never an error toast, never a default
    /// plan. Kept distinct from <see cref="Message"/> so a "nothing planned" turn
    /// and an "it's a chat" turn are distinguishable to anything that persists
    /// turns (see the taste journal's exclusion rule).
    /// </summary>
    public sealed record Nothing : AgentTurn
    {
        /// <summary>
        /// Shared singleton, since Nothing carries no data. Record equality still treats any other
        /// new Nothing() as equal to this one, so consumers can match on the type or compare values
        /// and never need to check for reference identity. Reusing Instance avoids allocating a
        /// fresh object on every empty turn and keeps the "nothing planned" outcome distinct from a
        /// Message turn.
        /// </summary>
        public static readonly Nothing Instance = new();
    }
}

/// <summary>
/// One affordance under a bubble, attached by the agent. The host renders it
/// faintly and on tap hands the user back to the agent (SPEC rule 4): a bare
/// reading re-runs as a fresh agent turn, a composition fills the composer —
/// same destinations as the welcome grid.
/// </summary>
public sealed record AgentFollowUp(
    AgentFollowUpKind Kind,
    string Gloss,
    Mail.Api.Contracts.Assistant.AssistantReading Resubmit);

/// <summary>
/// One raw request from the user, plus the already-gathered client context.
/// The host assembles this (see SPEC "No Android, per-tenant, or provider-specific
/// code in the toolbox" — the client reads its own sources and sends a
/// <see cref="Mail.Api.Contracts.Assistant.AssistantReading"/>, not raw files).
/// </summary>
public sealed record AgentRequest(
    string Text,
    AgentInputKind Input = AgentInputKind.Typed,
    AgentSelection? Selection = null,
    Guid? CurrentAccountId = null,
    Mail.Api.Contracts.Assistant.AssistantReading? PreRead = null);

/// <summary>
/// The user had something selected when they asked (SPEC "After the plan is
/// confirmed" → selections as plan input). This is what lets "archive the
/// selected" be a plan: the selection is a typed value handed to the resolver as
/// context, never spliced into the request text.
/// </summary>
public sealed record AgentSelection(
    Mail.Api.Contracts.Assistant.AssistantSelectionKind Kind,
    IReadOnlyList<ItemRef>? Items,
    IReadOnlyList<string>? Flags,
    IReadOnlyList<Recipient>? Senders,
    Guid? AccountId);
