namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Answers are keyed by the same ids as the request's questions, and a key absent here means that
/// question went unanswered. The metadata fields are nullable because a provider may not report
/// them. The Require accessors throw DecisionResponseException both when the id is missing and when
/// its answer has the other shape, so a boolean id read with RequireChoice fails the same way.
/// </summary>
public sealed record DecisionResult(
    IReadOnlyDictionary<string, DecisionAnswer> Answers,
    string? Provider,
    string? ResolvedModel,
    AiTokenUsage? Usage,
    AiCost? Cost,
    string? GenerationId)
{
    /// <summary>
    /// The answer to a boolean question.
    /// </summary>
    /// <returns>The probability that the claim of the specified question is true.</returns>
    /// <exception cref="DecisionResponseException">
    /// Thrown when the specified question ID does not have a corresponding boolean answer in the decision
    /// result.
    /// </exception>
    public double RequireBoolean(string questionId)
        => Answers.TryGetValue(questionId, out var answer) && answer is BooleanAnswer boolean
            ? boolean.Probability
            : throw new DecisionResponseException($"The decision response is missing the boolean answer '{questionId}'.");

    /// <summary>
    /// Requires that a specific answer exists for the given question type and retrieves it.
    /// </summary>
    /// <returns>The choice answer associated with the specified question.</returns>
    /// <exception cref="DecisionResponseException">
    /// Thrown when the specified question ID does not have a corresponding choice answer in the decision
    /// result.
    /// </exception>
    public ChoiceAnswer RequireChoice(string questionId)
        => Answers.TryGetValue(questionId, out var answer) && answer is ChoiceAnswer choice
            ? choice
            : throw new DecisionResponseException($"The decision response is missing the choice answer '{questionId}'.");
}

/// <summary>
/// Raised when a host's decision client is handed a response it cannot read into
/// the requested answer. A contract violation, not a transport failure: the
/// model answered, it just did not answer this. The caller's safe action applies.
/// </summary>
public sealed class DecisionResponseException(string message) : InvalidOperationException(message);
