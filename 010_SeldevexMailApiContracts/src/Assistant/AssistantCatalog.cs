using System;
using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// The setting keys the assistant's settings plan step may move.
/// </summary>
public static class AssistantSettings
{
    /// <summary>
    /// These values are sent as plain strings. The "setting" entry in AssistantArgs.Meanings
    /// repeats them word for word, so a key renamed or added here must also change there.
    /// </summary>
    public const string NewMailNotifications = "newMailNotifications";
    public const string QuietHours = "quietHours";
    public const string VoiceAutoConfirm = "voiceAutoConfirm";
    public const string CalendarReminders = "calendarReminders";
    public const string TaskReminders = "taskReminders";

    /// <summary>
    /// This list is the full set the settings step may move. Keep it equal to the constants above,
    /// because a key left out of it is not covered by this list even though its constant exists.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        NewMailNotifications, QuietHours, VoiceAutoConfirm, CalendarReminders, TaskReminders
    ];
}

/// <summary>The view identities the assistant's navigate steps may name.</summary>
public static class AssistantViews
{
    /// <summary>
    /// The strings are compared as given, so case matters: "mailRules" and "mailrules" are
    /// different values.
    /// </summary>
    public const string Mail = "mail";
    public const string Calendar = "calendar";
    public const string Tasks = "tasks";
    public const string Contacts = "contacts";
    public const string Settings = "settings";
    public const string MailRules = "mailRules";

    /// <summary>
    /// This list holds the views a navigate step may name. It has the same members as the "view"
    /// entry in AssistantArgs.Meanings, and the two must be changed together.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
        [Calendar, Tasks, Contacts, Settings, MailRules];
}

/// <summary>What each assistant-plan argument means on its own, with no intent in view.</summary>
public static class AssistantArgs
{
    /// <summary>
    /// Lookups use ordinal comparison, so argument names match only with exact case: "showAs" is
    /// found, "showas" is not. Each value describes the argument alone. The word "literal" marks a
    /// value passed as written, and the word "ref" marks something still to be resolved. Listed
    /// choices are separated by " | ".
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Meanings = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["account"] = "account ref the step is limited to",
        ["folder"] = "container ref (folder or label) the items are in",
        ["sender"] = "person or org ref the mails are from",
        ["recipient"] = "person ref the mails were sent to",
        ["period"] = "time ref (range) the items fall in",
        ["destination"] = "container ref the mails move to",
        ["category"] = "container ref of type category",
        ["language"] = "literal BCP-47 tag",
        ["always"] = "literal true when the sender's future mails go there too",
        ["kind"] = "literal Reply | ReplyAll | Forward",
        ["to"] = "person or group refs",
        ["cc"] = "person or group refs",
        ["bcc"] = "person or group refs",
        ["subject"] = "content ref",
        ["body"] = "content ref",
        ["title"] = "content ref",
        ["start"] = "time ref: the event's start (and end)",
        ["slot"] = "time ref: the window to find a free time in, with its duration",
        ["attendees"] = "person or group refs",
        ["calendar"] = "container ref of type calendar",
        ["location"] = "content ref",
        ["notes"] = "content ref",
        ["showAs"] = "literal Free | Tentative | Busy | OutOfOffice | WorkingElsewhere",
        ["when"] = "time ref the events fall in (a moment or a window)",
        ["attendee"] = "person ref in the events",
        ["newDate"] = "time ref: the day to move to",
        ["newStart"] = "time ref: the time to move to",
        ["shiftMinutes"] = "literal integer, negative for earlier",
        ["durationMinutes"] = "literal integer",
        ["newTitle"] = "content ref",
        ["newLocation"] = "content ref",
        ["series"] = "literal true for every occurrence of a recurring event",
        ["response"] = "literal Accept | Tentative | Decline",
        ["message"] = "content ref for the organizer",
        ["reminderMinutes"] = "literal integer (0 removes the reminder)",
        ["due"] = "time ref: a due date or the window the due dates fall in",
        ["important"] = "literal true to select important tasks",
        ["myDay"] = "literal true to select My Day tasks",
        ["list"] = "container ref of type taskList or contactList",
        ["overdue"] = "literal true",
        ["completed"] = "literal true to include done tasks",
        ["newDue"] = "time ref",
        ["clearDue"] = "literal true",
        ["setImportant"] = "literal true | false",
        ["setMyDay"] = "literal true | false",
        ["toList"] = "container ref the task moves to",
        ["step"] = "content ref",
        ["name"] = "content ref: the new name",
        ["newName"] = "content ref",
        ["parent"] = "container ref the new folder goes under",
        ["person"] = "person ref the contact action is about",
        ["favorites"] = "literal true",
        ["email"] = "literal address",
        ["phone"] = "literal number",
        ["rule"] = "rule ref: what the new rule matches and does",
        ["setting"] = "literal newMailNotifications | quietHours | voiceAutoConfirm | calendarReminders | taskReminders; any other setting is outOfScope",
        ["enabled"] = "literal true | false",
        ["view"] = "literal calendar | tasks | contacts | settings | mailRules"
    };
}
