namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// A single decision the model is asked to make. Each question declares its own
/// answer shape, so a label can answer yes/no while a bucket chooses among labels
/// without the contract growing a parallel type per task.
/// </summary>
public abstract record DecisionQuestion(string Instructions)
{
    /// <summary>
    /// Decision-specific guidance.
    /// </summary>
    public string Instructions { get; init; } = Instructions;
}
