using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// The known selection-flag vocabulary (<see cref="AssistantSelection.Flags"/>).
/// <see cref="All"/> is the closed set.
/// </summary>
public static class AssistantSelectionFlags
{
    // --- Mail / envelope ---
    public const string Unread = "unread";
    /// <summary>
    /// Read and Unread are separate flags, so a mixed selection can carry both at once.
    /// </summary>
    public const string Read = "read";
    public const string Flagged = "flagged";
    /// <summary>
    /// Wire values differ from member names here, so always use the constants rather than literals.
    /// </summary>
    public const string HasAttachments = "attachments";
    public const string Draft = "draft";
    public const string CanUnsubscribe = "can-unsubscribe";
    public const string HasCode = "verification-code";

    // --- Mail / folder membership ---
    public const string InInbox = "folder-inbox";
    /// <summary>
    /// Folder flags share the "folder-" prefix; a mail sits in one folder but a selection may span
    /// several.
    /// </summary>
    public const string InJunk = "folder-junk";
    public const string InArchive = "folder-archive";
    public const string InDeleted = "folder-deleted";
    public const string InSent = "folder-sent";

    // --- Mail / provider ---
    public const string Outlook = "provider-outlook";

    // --- Calendar ---
    public const string Invitation = "invitation";
    /// <summary>
    /// Calendar flags may appear alongside mail flags when the selection mixes item kinds.
    /// </summary>
    public const string Organizer = "organizer";
    public const string HasAttendees = "attendees";
    public const string Recurring = "recurring";
    public const string AllDay = "all-day";
    public const string OnlineMeeting = "online-meeting";

    // --- Calendar / task-item ---
    public const string Overdue = "overdue";
    /// <summary>
    /// Overdue and Completed apply to calendar and task items alike.
    /// </summary>
    public const string Completed = "completed";

    // --- Task item flags ---
    public const string Important = "important";
    /// <summary>
    /// A new flag must also be added to All, or it falls outside the closed set.
    /// </summary>
    public const string Favorite = "favorite";

    /// <summary>Read-only set of all known flags.</summary>
    public static readonly IReadOnlyList<string> All =
    [
        Unread, Read, Flagged, HasAttachments, Draft, CanUnsubscribe, HasCode,
        InInbox, InJunk, InArchive, InDeleted, InSent,
        Invitation,
        Organizer, HasAttendees, Recurring, AllDay, OnlineMeeting,
        Overdue, Completed,
        Important, Favorite,
        Outlook,
    ];
}
