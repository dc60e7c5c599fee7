namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// The order in which results are returned.
/// </summary>
public enum ResultOrder
{
    Newest,
    Oldest,
}
