namespace Seldevex.Agent.Runtime.Plan;

/// <summary>Hierarchy of step targets.</summary>
public abstract record StepTarget
{
    /// <summary>
    /// A null AccountId leaves the query unbound to one account; Folder and TaskListTarget need
    /// one.
    /// </summary>
    public sealed record Mails(Guid? AccountId, MailQuery Query) : StepTarget;

    public sealed record MailItems(IReadOnlyList<ItemRef> Items) : StepTarget;

    public sealed record Events(Guid? AccountId, EventQuery Query) : StepTarget;

    public sealed record EventItems(IReadOnlyList<ItemRef> Items) : StepTarget;

    public sealed record Tasks(Guid? AccountId, TaskQuery Query) : StepTarget;

    public sealed record TaskItems(IReadOnlyList<ItemRef> Items) : StepTarget;

    public sealed record Contacts(ContactQuery Query) : StepTarget;

    public sealed record ContactItems(IReadOnlyList<ItemRef> Items) : StepTarget;

    public sealed record Folder(Guid AccountId, Guid FolderId) : StepTarget;

    public sealed record TaskListTarget(Guid AccountId, Guid ListId) : StepTarget;

    /// <summary>
    /// N and Part name an earlier step and its output, both as given, unchecked here.
    /// </summary>
    public sealed record FromStep(int N, string Part) : StepTarget;

    public sealed record None : StepTarget
    {
        /// <summary>
        /// Shared instance; being a record, any other None also compares equal to it.
        /// </summary>
        public static readonly None Instance = new();
    }
}
