using Seldevex.Agent.Runtime.Plan;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Reading;

/// <summary>
/// Reads the LLM-facing action descriptions out of the assistant action catalog
/// (Seldevex.Mail.Api.Contracts.Assistant.AssistantActionCatalog).
/// </summary>
public static class ActionCatalog
{
    /// <summary>What a family acts on: mails | list | none — what it creates when a non-mail momentary asks for it.</summary>
    public static string Target(AgentAction action) => Info(action).Target;

    /// <summary>True if this action is one of the "find things" actions, whichever family the catalog puts it in.</summary>
    public static bool IsFind(AgentAction action)
        => Seldevex.Mail.Api.Contracts.Assistant.AssistantActionCatalog.IsFind(action.ToString());

    /// <summary>
    /// An action creates only when its catalog target is "none"; anything acting on existing mails,
    /// events, tasks, contacts, folders or lists never counts as creating.
    /// </summary>
    public static bool Creates(AgentAction action)
    {
        // Any target other than "none", including an unrecognised one, returns false before the
        // exclusion list is checked.
        if (Target(action) != "none")
            return false;

        // These three also target nothing but open a view, send or sync instead of making an item,
        // so they are kept out by name.
        return action is not (AgentAction.OpenView
            or AgentAction.SendDrafts or AgentAction.SyncMail);
    }

    /// <summary>The item kind a momentary action works on.</summary>
    public static ItemKind? ItemKindOf(AgentAction action) => Target(action) switch
    {
        "mails" => ItemKind.Mail,
        "events" => ItemKind.Event,
        "tasks" => ItemKind.Task,
        "contacts" => ItemKind.Contact,
        "folder" => ItemKind.Folder,
        "list" => ItemKind.TaskList,
        _ => (action is AgentAction.CreateDraft or AgentAction.CreateReplyDraft) ? ItemKind.Draft
           : action is AgentAction.CreateEvent ? ItemKind.Event
           : action is AgentAction.CreateTask ? ItemKind.Task
           : action is AgentAction.CreateTaskList ? ItemKind.TaskList
           : action is AgentAction.CreateContact ? ItemKind.Contact
           : action is AgentAction.CreateFolder ? ItemKind.Folder
           : (ItemKind?)null,
    };

    /// <summary>What a container arg names, by the slot's own name — "calendar" (event|tasks),
    /// "category" (any item), "list"/"toList" (a contact's list vs a task's list).</summary>
    public static ItemKind ContainerKindOf(AgentAction action, string argName) => argName switch
    {
        "calendar" => ItemKind.Calendar,
        "category" => ItemKind.Category,
        "list" or "toList" => Info(action).Family == "contact" ? ItemKind.ContactList : ItemKind.TaskList,
        _ => ItemKind.Folder,
    };

    /// <summary>
    /// Covers actions that remove items or reach outside the mailbox, such as sending drafts,
    /// replying to an invitation or unsubscribing; membership is fixed here by name, not taken from
    /// the catalog.
    /// </summary>
    public static bool IsDestructiveOrOutgoing(AgentAction action) => action is
        AgentAction.Delete or AgentAction.MarkJunk or AgentAction.Unsubscribe or AgentAction.SendDrafts
        or AgentAction.DeleteEvent or AgentAction.RespondToEvent
        or AgentAction.DeleteTask or AgentAction.DeleteTaskList
        or AgentAction.RemoveContactFromList or AgentAction.DeleteContact
        or AgentAction.EmptyFolder or AgentAction.DeleteFolder;

    /// <summary>
    /// An action may sit in several families: UpdateTask and UpdateEvent are in both the move and
    /// rename rows, and DeleteEvent is in both the delete and respond rows. FamiliesOf therefore
    /// returns every matching row, and an action in no row yields an empty sequence.
    /// </summary>
    private static readonly AgentAction[][] Families =
    [
        [AgentAction.Pin, AgentAction.PinFolder],
        [AgentAction.Unpin, AgentAction.UnpinFolder],
        [AgentAction.MarkRead, AgentAction.MarkFolderRead],
        [AgentAction.Delete, AgentAction.DeleteFolder, AgentAction.DeleteTask, AgentAction.DeleteEvent, AgentAction.DeleteContact, AgentAction.DeleteTaskList],
        [AgentAction.MoveToFolder, AgentAction.UpdateTask, AgentAction.AddContactToList, AgentAction.UpdateEvent],
        [AgentAction.RenameFolder, AgentAction.RenameTaskList, AgentAction.UpdateTask, AgentAction.UpdateEvent],
        [AgentAction.SyncFolder, AgentAction.SyncMail],
        [AgentAction.RespondToEvent, AgentAction.DeleteEvent],
        [AgentAction.SearchMail, AgentAction.FindEvents, AgentAction.FindTasks, AgentAction.FindContacts],
    ];

    /// <summary>The update-arg names this catalog publishes, per family.</summary>
    public static readonly IReadOnlyList<string> TaskChangeArgs = ["newTitle", "notes", "newDue", "clearDue", "setImportant", "setMyDay", "toList"];
    /// <summary>
    /// "newTitle" appears in both lists, so a bare arg name alone does not tell a task change from
    /// an event change.
    /// </summary>
    public static readonly IReadOnlyList<string> EventChangeArgs = ["newDate", "newStart", "shiftMinutes", "durationMinutes", "newTitle", "newLocation", "slot"];

    /// <summary>The families the action belongs to (an action can be in more than one of them).</summary>
    public static IEnumerable<AgentAction[]> FamiliesOf(AgentAction action) => Families.Where(f => f.Contains(action));

    /// <summary>
    /// Every target and family lookup goes through here, keyed by the enum's name, so renaming an
    /// AgentAction member changes which catalog entry it finds.
    /// </summary>
    public static AssistantActionInfo Info(AgentAction action) => AssistantActionCatalog.Find(action.ToString());

    /// <summary>The actions the action clerk thinks in — one of these names the mail to do.</summary>
    public static bool IsMailAction(AgentAction action) => Target(action) == "mails";

    /// <summary>The actions the action clerk thinks in — one of these names the event to do.</summary>
    public static bool IsEventAction(AgentAction action) => Target(action) == "events";

    /// <summary>The actions the action clerk thinks in — one of these names the task to do.</summary>
    public static bool IsTaskAction(AgentAction action) => Target(action) == "tasks";

    /// <summary>The actions the action clerk thinks in — one of these names the contact to do.</summary>
    public static bool IsContactAction(AgentAction action) => Target(action) == "contacts";

    /// <summary>
    /// The target string is the singular "folder", unlike the plural mails, events, tasks and
    /// contacts.
    /// </summary>
    public static bool IsFolderAction(AgentAction action) => Target(action) == "folder";
}
