namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Pick exactly one label. The answer is a probability for every label, so a caller
/// can act on a near-tie rather than only on the winner.
/// </summary>
///
/// <param name="Options">
/// Maps each label to a description.
/// </param>
public sealed record ChoiceQuestion(string Instructions, IReadOnlyDictionary<string, string> Options)
    : DecisionQuestion(Instructions)
{
    /// <summary>
    /// Keys are the labels a ChoiceAnswer may return; the descriptions only guide the model and are
    /// not echoed back.
    /// </summary>
    public IReadOnlyDictionary<string, string> Options { get; init; } = Options;
}
