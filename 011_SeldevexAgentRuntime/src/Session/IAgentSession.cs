using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Session;

/// <summary>
/// Where the request text came from.
/// </summary>
public enum AgentInputKind
{
    Typed,
    Spoken,
}

/// <summary>
/// Plain replies that carry no plan.
/// </summary>
public enum AgentMessageKind
{
    Remembered,
    Forgotten,
    ProposalSaved,
    StandingRuleRefused,
    OutOfScope,
    NotUnderstood,
    NeedsPreviousRequest,
    NothingMatched,
    Undone,
    Answer,
    Unavailable,
    CannotResolve,
    QuestionNeedsLanguageModel,
}

public enum AgentFollowUpKind
{
    RunOnce,
}

/// <summary>
/// PendingClarification is answered through AnswerAsync.
/// </summary>
public interface IAgentSession : System.IAsyncDisposable
{
    Task<AgentTurn> HandleAsync(AgentRequest request, CancellationToken ct);
    Task<AgentTurn> AnswerAsync(ClarificationAnswer answer, CancellationToken ct);
    Task<AgentTurn> ConfirmAsync(PlanConfirmation confirmation, CancellationToken ct);
    Task ReportAsync(PlanOutcome outcome, CancellationToken ct);
    /// <summary>
    /// Reset clears the session's state.
    /// </summary>
    void Reset();
    Clarification? PendingClarification { get; }

    AssistantReadRequest CreateReadRequest(AgentRequest request);
}
