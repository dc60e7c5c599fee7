using System.Collections.Generic;
using System.Linq;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// What the catalog knows about one action: who owns it, what it acts on, and which
/// optional arguments a model may supply.
/// </summary>
public sealed record AssistantActionInfo(string Name, string Family, string Target, string Meaning, IReadOnlyList<string> Args);

/// <summary>
/// The one definition of what the assistant could do: each action with its family, its
/// target and its argument names.
/// </summary>
public static class AssistantActionCatalog
{
	/// <summary>
	/// Argument names shared by every mail action, so each mail action can narrow its mails by the
	/// same filters; extra arguments are appended after these.
	/// </summary>
	private static readonly string[] MailSelection = ["account", "folder", "sender", "recipient", "period"];
	private static readonly string[] EventSelection = ["account", "calendar", "when", "attendee"];
	private static readonly string[] TaskSelection = ["account", "list", "due", "overdue", "important", "myDay", "completed"];
	private static readonly string[] FolderOnly = ["account", "folder"];

	/// <summary>
	/// Family "mail", target "mails"; the shared selection comes first, then any extra names, so a
	/// duplicate name here would appear twice in Args.
	/// </summary>
	private static AssistantActionInfo Mail(string name, string meaning, params string[] extra) =>
		new(name, "mail", "mails", meaning, [.. MailSelection, .. extra]);

	private static AssistantActionInfo Event(string name, string meaning, params string[] extra) =>
		new(name, "calendar", "events", meaning, [.. EventSelection, .. extra]);

	private static AssistantActionInfo Task(string name, string meaning, params string[] extra) =>
		new(name, "task", "tasks", meaning, [.. TaskSelection, .. extra]);

	/// <summary>
	/// Contacts have no shared selection list: every contact action starts from "person" alone.
	/// </summary>
	private static AssistantActionInfo Contact(string name, string meaning, params string[] extra) =>
		new(name, "contact", "contacts", meaning, ["person", .. extra]);

	/// <summary>
	/// Target is the singular "folder": these actions work on one folder, not on a set of items.
	/// </summary>
	private static AssistantActionInfo Folder(string name, string meaning, params string[] extra) =>
		new(name, "folder", "folder", meaning, [.. FolderOnly, .. extra]);

	/// <summary>
	/// Order is family by family; Name must be unique across the whole list, since ByName below is
	/// built with ToDictionary, which throws on a duplicate key and so fails the type's static
	/// initialization. Actions built with new(...) rather than a helper take none of the shared
	/// selection arguments.
	/// </summary>
	public static readonly IReadOnlyList<AssistantActionInfo> All =
	[
		// ---------- mail ----------
		Mail("SearchMail", "show or find mails; also answers \"what did X send\", \"any mail from X\""),
		Mail("MarkRead", "mark mails read"),
		Mail("MarkUnread", "mark mails unread"),
		Mail("Flag", "flag (star) mails"),
		Mail("Unflag", "remove the flag"),
		Mail("Archive", "archive mails"),
		Mail("Unarchive", "move archived mails back to the inbox"),
		Mail("Delete", "move mails to the trash"),
		Mail("MoveToFolder", "move mails to another folder", "destination"),
		Mail("MarkJunk", "mark as spam"),
		Mail("MarkNotJunk", "not spam: move out of junk"),
		Mail("MoveToFocused", "Outlook Focused inbox", "always"),
		Mail("MoveToOther", "Outlook Other inbox", "always"),
		Mail("Pin", "pin mails"),
		Mail("Unpin", "unpin mails"),
		Mail("Categorize", "apply a category", "category"),
		Mail("Uncategorize", "remove a category", "category"),
		Mail("Summarize", "summarize mails or say what they say (the app writes it); on null = the open mail"),
		Mail("Translate", "translate mails (the app writes it)", "language"),
		Mail("AnalyzeMail", "run Seldevex Intelligence on mails now"),
		Mail("CopyCode", "copy the verification code of the newest matching mail"),
		Mail("Unsubscribe", "unsubscribe from the senders of mails"),
		Mail("SendDrafts", "send existing drafts (never a new mail)"),
		new("CreateDraft", "draft", "none", "a new mail draft; opens the composer, never sends", ["account", "to", "cc", "bcc", "subject", "body"]),
		Mail("CreateReplyDraft", "a reply, reply-all or forward draft of a mail", "kind", "to", "cc", "bcc", "body"),

		// ---------- calendar ----------
		new("CreateEvent", "calendar", "none", "a new calendar event; \"I'm out of office Friday\" is an all-day event with showAs OutOfOffice", ["account", "calendar", "title", "start", "slot", "attendees", "location", "notes", "showAs"]),
		Event("FindEvents", "show existing events (what, when, whether)"),
		Event("DeleteEvent", "delete or cancel existing events", "series"),
		Event("UpdateEvent", "move, resize, rename or relocate existing events", "newDate", "newStart", "shiftMinutes", "durationMinutes", "newTitle", "newLocation", "slot", "series"),
		Event("SetEventShowAs", "change how existing events show the user's time", "showAs", "series"),
		Event("RespondToEvent", "accept, tentatively accept or decline invitations", "response", "message", "series"),
		Event("SetEventReminder", "set a reminder on existing events", "reminderMinutes", "series"),
		Event("JoinMeeting", "open the online meeting of an event"),

		// ---------- tasks ----------
		new("CreateTask", "task", "none", "a new to-do or reminder; \"I need to\", \"remind me to\", \"ich muss\", \"muszę\"", ["account", "list", "title", "due", "important", "myDay", "notes"]),
		Task("FindTasks", "show tasks"),
		Task("CompleteTask", "mark tasks done"),
		Task("ReopenTask", "mark done tasks open again"),
		Task("UpdateTask", "change tasks", "newTitle", "notes", "newDue", "clearDue", "setImportant", "setMyDay", "toList"),
		Task("AddTaskStep", "add a step (subtask) to a task", "step"),
		Task("DeleteTask", "delete tasks"),
		// list CONTAINERS, never the tasks inside them
		new("CreateTaskList", "task", "none", "a new task list", ["account", "name"]),
		new("RenameTaskList", "task", "list", "rename a task list", ["account", "list", "newName"]),
		new("DeleteTaskList", "task", "list", "delete a task list", ["account", "list"]),

		// ---------- contacts ----------
		Contact("FindContacts", "find or show contacts", "list", "category", "favorites"),
		Contact("FavoriteContact", "mark a contact as favorite"),
		Contact("UnfavoriteContact", "remove from favorites"),
		Contact("AddContactToList", "add a contact to a contact list", "list"),
		Contact("RemoveContactFromList", "remove a contact from a contact list", "list"),
		Contact("CategorizeContact", "apply a category to a contact", "category"),
		new("CreateContact", "contact", "none", "a new contact (needs an address or a phone)", ["name", "email", "phone"]),
		Contact("DeleteContact", "delete a contact"),

		// ---------- folders ----------
		Folder("MarkFolderRead", "mark a whole folder read"),
		Folder("EmptyFolder", "empty a folder (trash, junk)"),
		Folder("PinFolder", "pin a folder"),
		Folder("UnpinFolder", "unpin a folder"),
		Folder("RenameFolder", "rename a folder", "newName"),
		new("CreateFolder", "folder", "none", "a new folder (parent optional)", ["account", "name", "parent"]),
		Folder("DeleteFolder", "delete a folder"),
		Folder("SyncFolder", "synchronize one folder now"),

		// ---------- everywhere: no mail, no folder, no calendar ----------
		new("Undo", "system", "none", "undo the last delete or send", []),
		new("SyncMail", "system", "none", "synchronize mail now (one account or all)", ["account"]),
		new("ChangeSetting", "system", "none", "turn one of the listed app settings on or off (never a mail, sender or account action)", ["setting", "enabled"]),
		// where the APP goes, never a folder, list, calendar or inbox: those are finds.
		new("OpenView", "system", "none", "go to one of the listed app pages itself (never a folder, list, calendar or inbox: those are finds)", ["view"]),
		new("CreateMailRule", "rule", "none", "a new mail rule (filter) the app applies to future mails by itself", ["account", "rule", "name"]),
	];

	/// <summary>
	/// Built from All after it, as static fields initialize in textual order; moving this above All
	/// would read a null list. Lookups are case-sensitive: "markread" does not find "MarkRead".
	/// </summary>
	private static readonly Dictionary<string, AssistantActionInfo> ByName =
		All.ToDictionary(a => a.Name, System.StringComparer.Ordinal);

	/// <summary>
	/// Null or unknown names give null rather than throwing, so callers must check the result.
	/// </summary>
	public static AssistantActionInfo Find(string name) =>
		name != null && ByName.TryGetValue(name, out var action) ? action : null;

	/// <summary>
	/// Same case-sensitive rule as Find.
	/// </summary>
	public static bool IsKnown(string name) => Find(name) is not null;

	/// <summary>
	/// Whether the action only finds and shows items.
	/// </summary>
	public static bool IsFind(string action) => action is "SearchMail" or "FindEvents" or "FindTasks" or "FindContacts";
}
