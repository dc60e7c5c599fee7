namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// Used to narrow sender matches.
/// </summary>
public enum SenderKind
{
    Any,
    Person,
    Service,
    Newsletter,
}
