namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// The kind of thing a brain entry is about.
/// </summary>
public enum BrainSubjectType
{
    Contact,
    Account,
    Container,
    Org,
    Words,
    Self,
    Concept,
}
