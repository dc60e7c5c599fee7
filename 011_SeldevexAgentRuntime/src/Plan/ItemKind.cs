namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// Kinds of things a clarification or plan can refer to.
/// </summary>
public enum ItemKind
{
    Mail,
    Event,
    Task,
    Contact,
    Folder,
    Draft,
    Account,
    Calendar,
    TaskList,
    Category,
    ContactList,
    Sender,
    Action,
    Time,
    BrainEntry,
}
