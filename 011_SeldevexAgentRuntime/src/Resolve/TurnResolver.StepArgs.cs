using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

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
                    DestinationFolderId: action == AgentAction.MoveToFolder
                        ? ((await ResolveContainersAsync(step, action, "destination", scope, true, ct)).FirstOrDefault()
                            ?? throw new TurnMessageException(AgentMessageKind.NothingMatched, step.Gloss)).Id
                        : null,
                    CategoryId: action is AgentAction.Categorize or AgentAction.Uncategorize
                        ? (await ResolveContainersAsync(step, action, "category", scope, true, ct)).FirstOrDefault()?.Id
                        : null,
                    Language: step.Literal("language"), Always: step.Literal("always") == "true"),
            },
            "task" => action switch
            {
                AgentAction.CreateTask => await NewTaskArgsAsync(step, scope, ct),
                AgentAction.CreateTaskList => new StepArgs.FolderArgs(scope.One ?? DefaultAccount(step, "task", step.Gloss ?? "list")?.Id, ContentText(Refs(step, "name").FirstOrDefault()), null, null),
                AgentAction.RenameTaskList => new StepArgs.FolderArgs(null, null, ContentText(Refs(step, "newName").FirstOrDefault()), null),
                _ => new StepArgs.TaskChangeArgs(
                    ToListId: (await ResolveContainersAsync(step, action, "toList", scope, true, ct)).FirstOrDefault()?.Id,
                    NewDue: TimeOf(step, "newDue").Start,
                    NewTitle: ContentText(Refs(step, "newTitle").FirstOrDefault()),
                    Notes: ContentText(Refs(step, "notes").FirstOrDefault()),
                    ClearDue: step.Literal("clearDue") == "true",
                    SetImportant: Bool(step.Literal("setImportant")),
                    SetMyDay: Bool(step.Literal("setMyDay")),
                    Step: ContentText(Refs(step, "step").FirstOrDefault())),
            },
            "calendar" => action switch
            {
                AgentAction.CreateEvent => await ResolveCreateEventAsync(step, scope, ct),
                _ => await ResolveEventChangeArgsAsync(step, action, scope, ct),
            },
            "contact" => new StepArgs.ContactChangeArgs(
                ListId: (await ResolveContainersAsync(step, action, "list", AccountScope.All, true, ct)).FirstOrDefault()?.Id,
                CategoryId: (await ResolveContainersAsync(step, action, "category", scope, true, ct)).FirstOrDefault()?.Id,
                Name: ContentText(Refs(step, "name").FirstOrDefault()),
                Email: step.Literal("email"), Phone: step.Literal("phone")),
            "folder" => (action == AgentAction.CreateFolder
                    ? (await ResolveContainersAsync(step, action, "parent", scope, true, ct)).FirstOrDefault()
                    : null) switch
                {
                    var parent => new StepArgs.FolderArgs(
                        AccountId: scope.One ?? parent?.AccountId
                            ?? (action == AgentAction.CreateFolder
                                ? DefaultAccount(step, "mail", step.Gloss ?? "folder")?.Id
                                : null),
                        Name: ContentText(Refs(step, "name").FirstOrDefault()),
                        NewName: ContentText(Refs(step, "newName").FirstOrDefault()), ParentFolderId:
                            parent?.Id),
                },
            "rule" => await RuleAsync(step, scope, action, ct),
            "draft" => await ResolveDraftArgsAsync(step, action, scope, ct),
            _ => action == AgentAction.ChangeSetting && Enum.TryParse(step.Literal("setting"), true, out AgentSetting selected)
                ? new StepArgs.SettingArgs(selected, step.Literal("enabled") == "true")
                : action == AgentAction.OpenView && Enum.TryParse(step.Literal("view"), true, out AgentView view)
                    ? new StepArgs.ViewArgs(view, scope.One) : new StepArgs.SystemArgs(scope.One),
        };
    }
    #endregion
}
