namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Probability that the claim is true, so one minus it is the probability of false.
/// </summary>
public sealed record BooleanAnswer(double Probability) : DecisionAnswer;
