using Seldevex.Agent.Runtime.Plan;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>(step, slot, bullets) of a composed send awaiting the subject.</summary>
public sealed record PendingCompose(
    int StepN,
    string Slot,
    List<string> Points,
    string? Kind,
    string? Language,
    string? Tone,
    string? Length,
    IReadOnlyList<Recipient>? Recipients,
    Guid? AccountId);
