namespace Seldevex.Agent.Runtime.Brain;

/// <summary>
/// Declined entries hold refused suggestion signatures.
/// </summary>
public enum BrainEntryKind
{
    PersonRelation,
    PersonAlias,
    AccountNickname,
    Default,
    ContainerSynonym,
    SenderLabel,
    Group,
    Preference,
    Pick,
    FilterWord,
    Declined,
}
