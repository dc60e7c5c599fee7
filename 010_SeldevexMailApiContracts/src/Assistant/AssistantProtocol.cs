namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// How the assistant received the user's request. The attributes fix the JSON spellings to "typed"
/// and "spoken", so renaming a member does not change the wire value when a string enum converter
/// is in use.
/// </summary>
public enum AssistantInputKind
{
    /// <summary>
    /// Changing this string breaks compatibility with peers that already send or expect "typed".
    /// </summary>
    [System.Text.Json.Serialization.JsonStringEnumMemberName("typed")]
    Typed,

    [System.Text.Json.Serialization.JsonStringEnumMemberName("spoken")]
    Spoken
}

/// <summary>
/// Action names the assistant can ask the client to run. The values are matched as exact strings on
/// both sides, so renaming one breaks every peer still using the old name.
/// </summary>
public static class AssistantActions
{
    /// <summary>
    /// Each value equals its member name, so nameof and the constant give the same string.
    /// </summary>
    public const string SearchMail = "SearchMail";
    public const string MarkRead = "MarkRead";
    public const string MarkUnread = "MarkUnread";
    public const string Flag = "Flag";
    public const string Unflag = "Unflag";
    public const string Archive = "Archive";
    public const string Unarchive = "Unarchive";
    public const string Delete = "Delete";
    public const string MoveToFolder = "MoveToFolder";
    public const string MarkJunk = "MarkJunk";
    public const string MarkNotJunk = "MarkNotJunk";
    public const string MoveToFocused = "MoveToFocused";
    public const string MoveToOther = "MoveToOther";
    public const string Pin = "Pin";
    public const string Unpin = "Unpin";
    public const string Categorize = "Categorize";
    public const string Uncategorize = "Uncategorize";
    public const string Summarize = "Summarize";
    public const string Translate = "Translate";
    public const string AnalyzeMail = "AnalyzeMail";
    public const string CopyCode = "CopyCode";
    public const string Unsubscribe = "Unsubscribe";
    public const string SendDrafts = "SendDrafts";
    public const string CreateDraft = "CreateDraft";
    public const string CreateReplyDraft = "CreateReplyDraft";
    public const string CreateEvent = "CreateEvent";
    public const string FindEvents = "FindEvents";
    public const string DeleteEvent = "DeleteEvent";
    public const string UpdateEvent = "UpdateEvent";
    public const string SetEventShowAs = "SetEventShowAs";
    public const string RespondToEvent = "RespondToEvent";
    public const string SetEventReminder = "SetEventReminder";
    public const string JoinMeeting = "JoinMeeting";
    public const string CreateTask = "CreateTask";
    public const string FindTasks = "FindTasks";
    public const string CompleteTask = "CompleteTask";
    public const string ReopenTask = "ReopenTask";
    public const string UpdateTask = "UpdateTask";
    public const string AddTaskStep = "AddTaskStep";
    public const string DeleteTask = "DeleteTask";
    public const string CreateTaskList = "CreateTaskList";
    public const string RenameTaskList = "RenameTaskList";
    public const string DeleteTaskList = "DeleteTaskList";
    public const string FindContacts = "FindContacts";
    public const string FavoriteContact = "FavoriteContact";
    public const string UnfavoriteContact = "UnfavoriteContact";
    public const string AddContactToList = "AddContactToList";
    public const string RemoveContactFromList = "RemoveContactFromList";
    public const string CategorizeContact = "CategorizeContact";
    public const string CreateContact = "CreateContact";
    public const string DeleteContact = "DeleteContact";
    public const string MarkFolderRead = "MarkFolderRead";
    public const string EmptyFolder = "EmptyFolder";
    public const string PinFolder = "PinFolder";
    public const string UnpinFolder = "UnpinFolder";
    public const string RenameFolder = "RenameFolder";
    public const string CreateFolder = "CreateFolder";
    public const string DeleteFolder = "DeleteFolder";
    public const string SyncFolder = "SyncFolder";
    /// <summary>
    /// Undo is a plain action name like the rest. Its meaning has to be handled by whatever runs
    /// the actions.
    /// </summary>
    public const string Undo = "Undo";
    public const string SyncMail = "SyncMail";
    public const string CreateMailRule = "CreateMailRule";
    public const string ChangeSetting = "ChangeSetting";
    public const string OpenView = "OpenView";
}

/// <summary>
/// Recipient, attendee and header roles attached to assistant references. The values are lower-case
/// wire strings.
/// </summary>
public static class AssistantRoles
{
    public const string To = "to";
    public const string Cc = "cc";
    public const string Bcc = "bcc";
    public const string Optional = "optional";
    public const string Attendee = "attendee";
    public const string Organizer = "organizer";
    public const string Sender = "sender";
    public const string Subject = "subject";
}

/// <summary>
/// Condition kinds for assistant requests, sent as exact lower-case strings.
/// </summary>
public static class AssistantConditionKinds
{
    public const string Standing = "standing";
    public const string Repeat = "repeat";
    public const string If = "if";
}

/// <summary>
/// Container kinds an assistant reference can point at. Unknown gives a defined value when the kind
/// cannot be settled.
/// </summary>
public static class AssistantContainerTypes
{
    public const string Folder = "folder";
    public const string Label = "label";
    public const string Category = "category";
    public const string Calendar = "calendar";
    /// <summary>
    /// Camel-cased on the wire, unlike the single-word values.
    /// </summary>
    public const string TaskList = "taskList";
    public const string ContactList = "contactList";
    public const string Unknown = "unknown";
}

/// <summary>
/// Rule matching mode, either all conditions or any one of them.
/// </summary>
public static class AssistantRuleMatch
{
    public const string All = "all";
    public const string Any = "any";
}
