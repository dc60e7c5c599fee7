namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// A classification request: a model, a scoped state, a set of questions keyed by id,
/// and a request id supplied by the caller.
/// </summary>
public sealed record DecisionRequest(
    string Model,
    string State,
    IReadOnlyDictionary<string, DecisionQuestion> Questions,
    Guid RequestId);
