namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// Which kind of response draft to create.
/// </summary>
public enum ReplyKind
{
    Reply,
    ReplyAll,
    Forward,
}
