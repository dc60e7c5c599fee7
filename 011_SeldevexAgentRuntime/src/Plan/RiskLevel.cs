namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// Ordered from None to High.
/// </summary>
public enum RiskLevel
{
    None,
    Low,
    Medium,
    High,
}
