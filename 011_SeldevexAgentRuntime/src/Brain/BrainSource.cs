namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// Records how an entry came to be remembered.
/// </summary>
public enum BrainSource
{
    Stated,
    Pick,
    Proposal,
}
