namespace Seldevex.Mail.AI.Abstractions;

/// <param name="Choice">
/// The answer as a convenience: the single label that won. It duplicates
/// <paramref name="Probabilities"/>.
/// </param>
public sealed record ChoiceAnswer(
    string Choice,
    IReadOnlyDictionary<string, double> Probabilities,
    double? Confidence) : DecisionAnswer;
