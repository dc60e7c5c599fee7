namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// How a draft body is produced.
/// </summary>
public enum BodyKind
{
    Dictated,
    Composed,
    Points,
}
