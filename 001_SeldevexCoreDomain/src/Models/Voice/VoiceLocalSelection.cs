/*
 * Holds a selection of items of a single kind, where Kind decides which list, or the optional
 * folder, is meaningful. Each static factory fills one slot, sets every other list to an empty
 * array and leaves Folder null, so callers can read any list without null checks.
 */
using System.Collections.Generic;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Core.Domain.Models.Voice;

public sealed record VoiceLocalSelection(
    AssistantSelectionKind Kind,
    IReadOnlyList<MailCopy> Mails,
    IReadOnlyList<CalendarItem> Events,
    IReadOnlyList<AccountTask> Tasks,
    IReadOnlyList<AccountContact> Contacts,
    MailItemFolder? Folder)
{
    /// <summary>
    /// Reads only the slot that Kind selects. Any other Kind, including Folder, yields 1 when
    /// Folder is set and 0 otherwise, so ForFolder(f).Count is 1.
    /// </summary>
    public int Count => Kind switch
    {
        AssistantSelectionKind.Message => Mails.Count,
        AssistantSelectionKind.Event => Events.Count,
        AssistantSelectionKind.Task => Tasks.Count,
        AssistantSelectionKind.Contact => Contacts.Count,
        _ => Folder is null ? 0 : 1
    };

    /// <summary>
    /// Mails fills the message slot, so Count equals mails.Count.
    /// </summary>
    public static VoiceLocalSelection ForMails(IReadOnlyList<MailCopy> mails)
        => new(AssistantSelectionKind.Message, mails, System.Array.Empty<CalendarItem>(), System.Array.Empty<AccountTask>(), System.Array.Empty<AccountContact>(), null);

    public static VoiceLocalSelection ForEvents(IReadOnlyList<CalendarItem> events)
        => new(AssistantSelectionKind.Event, System.Array.Empty<MailCopy>(), events, System.Array.Empty<AccountTask>(), System.Array.Empty<AccountContact>(), null);

    public static VoiceLocalSelection ForTasks(IReadOnlyList<AccountTask> tasks)
        => new(AssistantSelectionKind.Task, System.Array.Empty<MailCopy>(), System.Array.Empty<CalendarItem>(), tasks, System.Array.Empty<AccountContact>(), null);

    public static VoiceLocalSelection ForContacts(IReadOnlyList<AccountContact> contacts)
        => new(AssistantSelectionKind.Contact, System.Array.Empty<MailCopy>(), System.Array.Empty<CalendarItem>(), System.Array.Empty<AccountTask>(), contacts, null);

    /// <summary>
    /// No list carries items here, and Count reports 1 for a non-null folder.
    /// </summary>
    public static VoiceLocalSelection ForFolder(MailItemFolder folder)
        => new(AssistantSelectionKind.Folder, System.Array.Empty<MailCopy>(), System.Array.Empty<CalendarItem>(), System.Array.Empty<AccountTask>(), System.Array.Empty<AccountContact>(), folder);
}
