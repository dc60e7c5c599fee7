namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// Why a request was not turned into steps, and what to say to the user.
/// </summary>
public sealed record AssistantRefusal(string Reason, string? Say = null);

/// <summary>
/// How a turn relates to the previous one: it corrects or elides one of its steps, or undoes it.
/// </summary>
public sealed record AssistantDiscourse(
    AssistantStepLink? Corrects = null,
    AssistantStepLink? Elides = null,
    bool Undo = false);

/// <summary>
/// A statement the user made about a ref (a name, a relationship, a preference) that the assistant
/// may remember. Subject and Object are ref ids; Polarity false means the statement is negated.
/// </summary>
public sealed record AssistantMemoryStatement(
    string Subject,
    string Predicate,
    string? Field = null,
    string? Object = null,
    string? Value = null,
    bool Polarity = true,
    string? Basis = null,
    string? SaidAs = null,
    string? Kind = null);
