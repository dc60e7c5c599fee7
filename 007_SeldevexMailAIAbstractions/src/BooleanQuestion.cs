namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Is the claim true? The answer is the probability that it is.
/// </summary>
/// <param name="TrueCriteria">
/// Optional guidance on what evidence would make the claim true.
/// </param>
/// <param name="FalseCriteria">
/// Optional guidance on what evidence would make the claim false.
/// </param>
public sealed record BooleanQuestion(string Instructions, string? TrueCriteria = null, string? FalseCriteria = null)
    : DecisionQuestion(Instructions)
{
    /// <summary>
    /// Null means no guidance for that side; the claim is judged on the instructions alone. Both
    /// criteria are independent and may be set separately.
    /// </summary>
    public string? TrueCriteria { get; init; } = TrueCriteria;

    public string? FalseCriteria { get; init; } = FalseCriteria;
}
