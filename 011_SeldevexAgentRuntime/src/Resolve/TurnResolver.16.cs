using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DomainIndex;
using Seldevex.Agent.Runtime.Assistant;
using Seldevex.Agent.Runtime.Classify;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Structure;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Agent;
using Seldevex.Mail.Api.Contracts.Assistant;
using Seldevex.Mail.Api.Contracts.Mail;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
    #region ResolveStep
    /// <summary>
    /// Turns one plan step into the concrete arguments for its action, choosing the shape by the
    /// action's family from ActionCatalog. Only a move to a folder fails outright when nothing
    /// matches; every other unmatched container or missing text becomes null, so callers must
    /// accept partial arguments.
    /// </summary>
    private async Task<StepArgs> ResolveStepAsync(AssistantStep step, AgentAction action,
        AccountScope scope, CancellationToken ct)
    {
        // Where several containers match, only the first is used. Arguments are evaluated left to
        // right, so a move whose destination matches nothing throws NothingMatched, carrying the
        // step's gloss, before any category lookup runs. Contact groups are searched in all
        // accounts whatever the turn's scope. A folder's account comes from the single scoped
        // account, then the parent's account, and falls back to the default mail account only for
        // CreateFolder. Flags such as "always", "clearDue" and "enabled" are set only by the exact
        // lowercase literal "true". Unknown families yield SettingArgs or ViewArgs when the name
        // parses case-insensitively, and SystemArgs otherwise.
        return ActionCatalog.Info(action).Family switch
        {
            "mail" => action switch
            {
                AgentAction.CreateReplyDraft => await ResolveDraftArgsAsync(step, action, scope, ct),
                _ => new StepArgs.MailChangeArgs(
                    folderId: action == AgentAction.MoveToFolder
                        ? ((await ResolveContainersAsync(step, action, "destination", scope, true, ct)).FirstOrDefault()
                            ?? throw new TurnMessageException(AgentMessageKind.NothingMatched, step.Gloss)).Id
                        : null,
                    categoryId: action is AgentAction.AddCategory or AgentAction.RemoveCategory
                        ? (await ResolveContainersAsync(step, action, "category", scope, true, ct)).FirstOrDefault()?.Id
                        : null,
                    label: step.Literal("language"), always: step.Literal("always") == "true"),
            },
            "task" => action switch
            {
                AgentAction.CreateTask => await ResolveTaskArgsAsync(step, scope, ct),
                AgentAction.CreateTaskList => new StepArgs.FolderArgs(scope.One ?? DefaultAccount(step, "task", step.Gloss ?? "list")?.Id, ContentText(Refs(step, "name").FirstOrDefault()), null, null),
                AgentAction.RenameTaskList => new StepArgs.FolderArgs(null, null, ContentText(Refs(step, "newName").FirstOrDefault()), null),
                _ => new StepArgs.TaskChangeArgs(
                    toListId: (await ResolveContainersAsync(step, action, "toList", scope, true, ct)).FirstOrDefault()?.Id,
                    newDue: TimeOf(step, "newDue").Start,
                    newTitle: ContentText(Refs(step, "newTitle").FirstOrDefault()),
                    newNotes: ContentText(Refs(step, "notes").FirstOrDefault()),
                    clearDue: step.Literal("clearDue") == "true",
                    important: Bool(step.Literal("setImportant")),
                    myDay: Bool(step.Literal("setMyDay")),
                    step: ContentText(Refs(step, "step").FirstOrDefault())),
            },
            "calendar" => action switch
            {
                AgentAction.CreateEvent => await ResolveEventArgsAsync(step, scope, ct),
                _ => await ResolveEventChangeArgsAsync(step, action, scope, ct),
            },
            "contact" => new StepArgs.ContactChangeArgs(
                groupId: (await ResolveContainersAsync(step, action, "list", AccountScope.All, true, ct)).FirstOrDefault()?.Id,
                contactId: (await ResolveContainersAsync(step, action, "category", scope, true, ct)).FirstOrDefault()?.Id,
                newName: ContentText(Refs(step, "name").FirstOrDefault()),
                email: step.Literal("email"), phone: step.Literal("phone")),
            "folder" => (action == AgentAction.CreateFolder
                    ? (await ResolveContainersAsync(step, action, "parent", scope, true, ct)).FirstOrDefault()
                    : null) switch
                {
                    var parent => new StepArgs.FolderArgs(
                        accountId: scope.One ?? parent?.AccountId
                            ?? (action == AgentAction.CreateFolder
                                ? DefaultAccount(step, "mail", step.Gloss ?? "folder")?.Id
                                : null),
                        name: ContentText(Refs(step, "name").FirstOrDefault()),
                        newName: ContentText(Refs(step, "newName").FirstOrDefault()), parentId:
                            parent?.Id),
                },
            "rule" => await ResolveMailRuleArgsAsync(step, action, scope, ct),
            "draft" => await ResolveDraftArgsAsync(step, action, scope, ct),
            _ => action == AgentAction.ChangeSetting && Enum.TryParse(step.Literal("setting"), true, out AgentSetting selected)
                ? new StepArgs.SettingArgs(selected, step.Literal("enabled") == "true")
                : action == AgentAction.OpenView && Enum.TryParse(step.Literal("view"), true, out AgentView view)
                    ? new StepArgs.ViewArgs(view, scope.One) : new StepArgs.SystemArgs(scope.One),
        };
    }
    #endregion
}
