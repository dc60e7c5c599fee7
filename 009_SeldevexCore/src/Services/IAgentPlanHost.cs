/*
 * The host lets an assistant plan put results in front of the user. It can open a mail, a search
 * over chosen folders, an event or its editor, a draft, a mail rule or a named view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Models.Calendar;
using Seldevex.Core.Domain.Models.Folders;
using Seldevex.Core.Domain.Models.MailItem;

namespace Seldevex.Core.Services;

/// <summary>
/// The conversation panel's window onto the app: what an assistant step opens for the user.
/// </summary>
public interface IAgentPlanHost
{
    Task OpenMailAsync(MailCopy mail);

    Task OpenSearchAsync(MailAccount account, IReadOnlyList<IMailItemFolder> folders, MailSearchCriteria criteria);

    Task OpenEventAsync(CalendarItem calendarItem);

    Task OpenEventEditorAsync(CalendarEventComposeNavigationArgs args);

    Task OpenDraftAsync(MailAccount account, MailCopy draft);

    Task OpenMailRuleAsync(Guid accountId, Guid ruleId);

    Task OpenViewAsync(AgentView view, Guid? accountId);
}
