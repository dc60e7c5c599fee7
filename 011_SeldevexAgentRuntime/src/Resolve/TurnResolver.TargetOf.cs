#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
    private enum Existence
    {
        Impossible,
        WrongRole,
        Missing,
        Plausible,
    }

    private enum PersonUse
    {
        Recipient,
        Filter,
        RuleSender,
        Loose,
    }

    /// <summary>
    /// Finds what one step acts on and, for some mail actions, how many items that is at most.
    /// Returns None when the action targets nothing or creates something.
    /// </summary>
    private async Task<(StepTarget, int?)> TargetOfAsync(AssistantStep step, AgentAction action, AccountScope scope, CancellationToken ct)
    {
        var r = Item(step);

        // A step that creates something acts on nothing that exists, even when said of the selection.
        if (step.On == "selection" && ActionCatalog.Creates(action))
        {
            return (StepTarget.None.Instance, null);
        }

        // The selection: when it is named, or when nothing else is and its kind fits the action.
        if (step.On == "selection"
            || (r == null && _t.Request.Selection != null && !ActionCatalog.Creates(action)
                && ActionCatalog.ItemKindOf(action) is { } objectKind && SelectionKindMatches(objectKind)))
        {
            var sel = _t.Request.Selection;
            // The selection wins only when it holds items; an empty selection falls through to the
            // checks below.
            if (sel is { Items.Count: > 0 }) return PartOf(step, ActionCatalog.ItemKindOf(action).GetValueOrDefault(), sel.Items);
        }

        var filterTouchesMail = step.Args.Any(a =>
            FilterArgs.Contains(a.Name) && (a.Ref != null || a.Refs is { Count: > 0 }));
        // Only the first step with no reference, no source step and no filter argument counts as a
        // fresh search.
        var newSearch = r == null && step.From == null && step.N == 1 && !filterTouchesMail;
        // Text the user never said is the model's own, not something to search for.
        var researched = !filterTouchesMail && r is { Text.Length: > 0 }
            && r.By != "pronoun"
            && !TextMatch.Quoted(_t.Request.Text, r.Text) && !TextMatch.Quoted(_t.Request.Text, r.Norm);

        // Naming the selection when none exists is read as pointing back at earlier items.
        var pointsBack = r?.By == "pronoun" || _previousItemsSteps.Contains(step.N)
            || (step.On == "selection" && _t.Request.Selection == null && !filterTouchesMail);

        if ((pointsBack || newSearch || researched) && !ActionCatalog.Creates(action)
            && ActionCatalog.ItemKindOf(action) is { } kind)
        {
            // Drafts are addressed as mail.
            if (kind == ItemKind.Draft) kind = ItemKind.Mail;

            var last = _ctx.LastTouched(Now, kind);

            // The selection stands in when nothing was touched, or when a positional
            // reference points only at what is selected.
            if (_t.Request.Selection is { Items.Count: > 0 } sel)
            {
                // A positional reference such as "the second one" keeps its order from the
                // selection when every touched item is also selected.
                if (last.Count == 0 || (IsPositional(step.Scope) && last.All(i => sel.Items.Any(s => s.Key == i.Key))))
                    last = sel.Items;
            }

            if (last.Count == 0)
            {
                // Only a pronoun with nothing to point at is an error; other cases go on to build
                // a search.
                if (r?.By == "pronoun")
                    throw new TurnMessageException(AgentMessageKind.NeedsPreviousRequest, SaidAs(r));
            }
            else
            {
                return PartOf(step, kind, last);
            }
        }

        var target = ActionCatalog.Target(action);
        switch (target)
        {
            case "mails":
            {
                var queryTask = ResolveMailQueryAsync(step, action, scope, r, ct).ConfigureAwait(false);
                var query = await queryTask;
                Guid? account = scope.One ?? (query.FolderIds.Count > 0
                    ? _index.Containers.FirstOrDefault(c => c.Id == query.FolderIds[0])?.AccountId
                    : null);

                // Folders in more than one account leave the count and search unscoped to any
                // single account.
                if (query.FolderIds.Count > 0 &&
                    query.FolderIds.Select(f => _index.Containers.FirstOrDefault(c => c.Id == f)?.AccountId)
                        .Distinct().Count() > 1)
                    account = null;

                int? upTo = null;
                // Finding, summarizing and copying a code are not bounded by a count, so they
                // skip it.
                if (!ActionCatalog.IsFind(action) && action is not (AgentAction.Summarize or AgentAction.CopyCode))
                {
                    try
                    {
                        var totalTask = _q.CountMailsAsync(account, query, ct).ConfigureAwait(false);
                        var total = await totalTask;
                        upTo = total;
                        // A query limit of zero or less means no cap, so only a positive limit
                        // lowers the count.
                        if (query.Limit > 0) upTo = Math.Min(total, query.Limit);
                        // A reply draft answers a single mail, so at most one is counted, even
                        // when the total is larger.
                        if (action == AgentAction.CreateReplyDraft) upTo = Math.Min(upTo.Value, 1);
                    }
                    catch (NotSupportedException)
                    {
                    }
                }

                return (new StepTarget.Mails(account, query), upTo);
            }
            case "events":
                return await ResolveEventTargetAsync(step, action, r, scope, ct).ConfigureAwait(false);
            case "tasks":
                return await ResolveTaskTargetAsync(step, action, r, scope, ct).ConfigureAwait(false);
            case "contacts":
                return await ResolveContactTargetAsync(step, action, r, scope, ct).ConfigureAwait(false);
            case "folder":
            {
                var folders = await ResolveContainersAsync(step, action, "folder", scope, ct: ct).ConfigureAwait(false);
                if (folders.Count == 0)
                {
                    var wellKnown = r?.Props?.WellKnown;
                    if (wellKnown != null) folders = WellKnownContainers(wellKnown, scope.Ids).ToList();
                }

                if (folders.Count == 0 && r != null)
                {
                    // As a last try, the reference itself is added as a folder argument and the
                    // search is run again.
                    folders = (await ResolveContainersAsync(step with { Args = [..step.Args, new AssistantArg("folder", r.Id, null, null)] },
                            action, "folder", scope, ct: ct).ConfigureAwait(false)).ToList();
                }

                if (folders.Count == 0) throw new TurnMessageException(AgentMessageKind.NothingMatched, step.Gloss);
                if (folders.Count > 1)
                {
                    // Several folders match, so the user picks; the step stops here until an
                    // answer exists.
                    var picked = Consume(step.N, "folder", ClarificationKind.PickContainer, step.Gloss ?? "folder",
                        folders.Select(f => ContainerToCandidate(f, 0.5, false)).ToList());
                    folders = picked.Refs.Select(Find).OfType<DomainIndex.Container>().ToList();
                    if (folders.Count == 0) throw new TurnMessageException(AgentMessageKind.NothingMatched, step.Gloss);
                }

                return (new StepTarget.Folder(folders[0].AccountId, folders[0].Id), null);
            }
            case "list":
            {
                var lists = await ResolveContainersAsync(step, action, "list", scope, ct: ct).ConfigureAwait(false);
                if (lists.Count == 0) throw new TurnMessageException(AgentMessageKind.NothingMatched, step.Gloss);
                // When several lists match, the first is used without asking.
                return (new StepTarget.TaskListTarget(lists[0].AccountId, lists[0].Id), null);
            }
            default:
                return (StepTarget.None.Instance, null);
        }
    }

    /// <summary>
    /// The arguments of a new task: the list it goes into, if one was found, and what the
    /// step says about its title, due time, importance, day and notes.
    /// </summary>
    private async Task<StepArgs> NewTaskArgsAsync(
        AssistantStep step, AccountScope scope, CancellationToken ct)
    {
        var list = await ResolveListForNewTaskAsync(step, scope, ct).ConfigureAwait(false);
        var due = TimeOf(step, "due");

        return new StepArgs.TaskArgs(
            list?.Id,
            ContentText(Refs(step, "title").FirstOrDefault()),
            due.Start,
            step.Literal("important") == "true",
            step.Literal("myDay") == "true",
            ContentText(Refs(step, "notes").FirstOrDefault()));
    }

}
