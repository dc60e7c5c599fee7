using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Agent.Runtime.Plan;

/// <summary>
/// Typed argument bag for plan steps.
/// </summary>
public abstract record StepArgs
{
    public sealed record NoArgs : StepArgs
    {
        /// <summary>
        /// Shared instance for steps without arguments. Records compare by value, so any NoArgs
        /// equals this one.
        /// </summary>
        public static readonly NoArgs Instance = new();
    }

    /// <summary>
    /// All members default to null or false, so one record can carry any combination of mail
    /// changes.
    /// </summary>
    public sealed record MailChangeArgs(
        Guid? DestinationFolderId = null,
        Guid? CategoryId = null,
        string Language = null,
        bool Always = false) : StepArgs;

    public sealed record DraftArgs(
        Guid? AccountId,
        IReadOnlyList<Recipient> To,
        IReadOnlyList<Recipient> Cc,
        IReadOnlyList<Recipient> Bcc,
        string Subject,
        DraftBody Body,
        ReplyKind? Kind,
        string Language,
        string Tone,
        bool Send = false) : StepArgs;

    /// <summary>
    /// Inside StepArgs this name shadows System.EventArgs, so code here that means the framework
    /// type must write it fully qualified.
    /// </summary>
    public sealed record EventArgs(
        Guid? CalendarId,
        string Title,
        DateTime? Start,
        DateTime? End,
        bool AllDay,
        IReadOnlyList<Recipient> Attendees,
        string Location,
        string Notes,
        string ShowAs,
        SlotRequest Slot,
        IReadOnlyList<string> TimeAssumed) : StepArgs;

    public sealed record EventChangeArgs(
        DateTime? NewDate = null,
        DateTime? NewStart = null,
        int? ShiftMinutes = null,
        int? DurationMinutes = null,
        string NewTitle = null,
        string NewLocation = null,
        string ShowAs = null,
        string Response = null,
        string Message = null,
        int? ReminderMinutes = null,
        bool Series = false,
        SlotRequest Slot = null) : StepArgs;

    public sealed record TaskArgs(
        Guid? ListId,
        string Title,
        DateTime? Due,
        bool Important,
        bool MyDay,
        string Notes) : StepArgs;

    /// <summary>
    /// ClearDue is a separate flag because a null NewDue cannot tell "leave the due date" apart
    /// from "remove it".
    /// </summary>
    public sealed record TaskChangeArgs(
        string NewTitle = null,
        string Notes = null,
        DateTime? NewDue = null,
        bool ClearDue = false,
        bool? SetImportant = null,
        bool? SetMyDay = null,
        Guid? ToListId = null,
        string Step = null) : StepArgs;

    public sealed record ContactChangeArgs(
        Guid? ListId = null,
        Guid? CategoryId = null,
        string Name = null,
        string Email = null,
        string Phone = null) : StepArgs;

    public sealed record FolderArgs(
        Guid? AccountId = null,
        string Name = null,
        string NewName = null,
        Guid? ParentFolderId = null) : StepArgs;

    public sealed record SystemArgs(Guid? AccountId = null) : StepArgs;

    /// <summary>
    /// Unlike the other argument records, AccountId is not nullable here, so a mail rule always
    /// names its account.
    /// </summary>
    public sealed record MailRuleArgs(
        Guid AccountId,
        string Name,
        MailFilterMatchMode Match,
        IReadOnlyList<MailRuleCondition> Conditions,
        IReadOnlyList<MailRuleAction> Actions) : StepArgs
    {
        /// <summary>
        /// True when any action moves or deletes a message, so a rule that only moves mail also
        /// counts. Throws if Actions is null.
        /// </summary>
        public bool Deletes => Actions.Any(a => a.Type is MailFilterActionType.MoveToFolder or MailFilterActionType.Delete);
    }

    public sealed record SettingArgs(AgentSetting Setting, bool Enabled) : StepArgs;

    public sealed record ViewArgs(AgentView View, Guid? AccountId = null) : StepArgs;
}
