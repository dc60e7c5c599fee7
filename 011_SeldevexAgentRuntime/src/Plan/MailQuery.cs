using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// Raw mail retrieval query: folder scope, sender addresses, sender domains, sender words, recipient addresses, free
/// text, item type, state flags, sender kind, date bounds, result limit and ordering, with an optional negation.
/// </summary>
public sealed record MailQuery(
    IReadOnlyList<Guid> FolderIds,
    bool AllFolders,
    IReadOnlyList<string> SenderAddresses,
    IReadOnlyList<string> SenderDomains,
    string? SenderWords,
    IReadOnlyList<string> RecipientAddresses,
    string? Text,
    string? ItemType,
    MailStateFlags Flags,
    SenderKind SenderKind,
    DateTime? From,
    DateTime? To,
    int Limit,
    ResultOrder Order,
    bool Negated = false)
{
    /// <summary>
    /// Builds a new instance on every access, so callers can start from it with a with-expression.
    /// It applies no filters: no folder ids but AllFolders set, empty address and domain lists,
    /// null text fields, Any flags and sender kind, open date bounds, Limit 0, newest first and not
    /// negated.
    /// </summary>
    public static MailQuery Empty => new(
        FolderIds: Array.Empty<Guid>(),
        AllFolders: true,
        SenderAddresses: Array.Empty<string>(),
        SenderDomains: Array.Empty<string>(),
        SenderWords: null,
        RecipientAddresses: Array.Empty<string>(),
        Text: null,
        ItemType: null,
        Flags: MailStateFlags.Any,
        SenderKind: SenderKind.Any,
        From: null,
        To: null,
        Limit: 0,
        Order: ResultOrder.Newest);
}

/// <summary>
/// Raw calendar retrieval query: calendar scope, title words, attendee addresses, attendee words, date bounds and
/// result limit.
/// </summary>
public sealed record EventQuery(
    IReadOnlyList<Guid> CalendarIds,
    string? TitleWords,
    IReadOnlyList<string> AttendeeAddresses,
    string? AttendeeWords,
    DateTime? From,
    DateTime? To,
    int Limit,
    bool All)
{
    /// <summary>
    /// Also a new instance per access. Unlike MailQuery.Empty, All is false here, with no calendar
    /// ids, open date bounds and Limit 0.
    /// </summary>
    public static EventQuery Empty => new(
        CalendarIds: Array.Empty<Guid>(),
        TitleWords: null,
        AttendeeAddresses: Array.Empty<string>(),
        AttendeeWords: null,
        From: null,
        To: null,
        Limit: 0,
        All: false);
}
