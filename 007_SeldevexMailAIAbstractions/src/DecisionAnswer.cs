namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// A validated answer, still in the shape the question asked for. The host
/// interprets it; callers read typed accessors such as
/// <see cref="DecisionResult.RequireBoolean(string)"/>.
/// </summary>
public abstract record DecisionAnswer;
