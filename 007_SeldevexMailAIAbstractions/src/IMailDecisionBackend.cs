namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Decision backends expose a descriptor so the caller can choose among several.
/// </summary>
public interface IMailDecisionBackend
{
    DecisionBackendDescriptor Descriptor { get; }

    Task<DecisionResult> EvaluateAsync(DecisionRequest request, CancellationToken cancellationToken = default);
}
