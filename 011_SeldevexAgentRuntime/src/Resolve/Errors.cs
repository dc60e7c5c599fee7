using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Session;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// The turn cannot or should not continue without the author (Calendar-agent §8.3, §1.4, §14.5) — a
/// resolution is ambiguous, or the op needs time the author did not give and we will not guess. It
/// carries a genuine clarification the adapter asks in plain language (§19.10). It never carries a
/// rendered sentence: wording for the author is the adapter's job, selected by <see cref="Clarification.Kind"/>.
/// </summary>
public sealed class NeedsClarificationException : Exception
{
    /// <summary>
    /// Carries the structured choice only; no wording is composed here.
    /// </summary>
    public Clarification Clarification { get; }

    public NeedsClarificationException(Clarification clarification)
        : base(clarification.Kind.ToString()) => Clarification = clarification;
}

/// <summary>
/// The turn must stop, but there is no choice to ask about — the author stated nothing answerable, a
/// blocked or forbidden request, an unsupported type. Kind and gloss only, never composed prose
/// (Calendar-agent §1.4, §8.10).
/// </summary>
public sealed class TurnMessageException(AgentMessageKind kind, string? gloss = null) : Exception
{
    /// <summary>
    /// Kind selects the adapter's wording; Gloss is a short hint, not a sentence for the author.
    /// </summary>
    public AgentMessageKind Kind { get; } = kind;
    public string Gloss { get; } = gloss;
}
