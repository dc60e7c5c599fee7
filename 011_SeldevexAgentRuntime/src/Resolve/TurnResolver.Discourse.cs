using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Policy;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// Runs per step, in order. By the time a step runs, earlier steps have resolved, so a step
/// linked to an earlier one can take over that step's items. This decides targets against live
/// state, fills the action's arguments, and assesses risk from action + scope.
/// </summary>
public sealed partial class TurnResolver
{
    // ── steps ────────────────────────────────────────────────────────────────

    private List<AssistantStep> ApplyDiscourse(List<AssistantStep> steps)
    {
        var disc = R.Discourse;
        // Only a turn that corrects or elides the previous one is rewritten.
        if (disc is null || (disc.Corrects is null && disc.Elides is null)) return steps;

        // A steps:[] turn carrying memory is a whole turn in its own right, so nothing here
        // guesses at prior state.
        if (steps.Count == 0 && R.Memory is { Count: > 0 }) return steps;

        var prev = _ctx.Last(Now);
        if (prev is null)
        {
            // With steps of its own the turn can stand alone. An empty turn without a previous one
            // has nothing to continue.
            if (steps.Count > 0)
                return steps;

            throw new TurnMessageException(AgentMessageKind.NeedsPreviousRequest, null);
        }

        var linkedStep = disc.Corrects?.Step ?? disc.Elides!.Step;
        // If the linked step number is not in the previous reading, the first previous step is
        // used instead.
        var linked = prev.Reading.Steps.FirstOrDefault(s => s.N == linkedStep)
            ?? prev.Reading.Steps.FirstOrDefault();

        if (linked is null)
        {
            if (steps.Count > 0)
                return steps;

            throw new TurnMessageException(AgentMessageKind.NeedsPreviousRequest, null);
        }

        // A step that points back at the previous turn's items and carries no filters of its own
        // acts on the items that turn touched, when there are any.
        if (steps.Count > 0
            && prev.Outcome is not null
            && HasOwnFilters(steps[0], linked) is false
            && ItemPointsBack(steps[0]))
        {
            var touchedKind = ActionCatalog.ItemKindOf(ReadingValidator.ToAction(steps[0].Action));
            if (touchedKind is { } itemKind
                && ActionCatalog.Creates(ReadingValidator.ToAction(steps[0].Action)) is false
                && _ctx.LastTouched(Now, itemKind).Count > 0)
            {
                // Recorded so target resolution uses the previous turn's touched items. Actions
                // that create items are excluded.
                _previousItemsSteps.Add(steps[0].N);
                return steps;
            }
        }

        // The previous turn's refs are renamed with a per-step prefix so they cannot collide with
        // this turn's ids. For example, ref "r1" linked from step 2 becomes "p2_r1". Members and
        // RelTo are rewritten too, so group and time links stay within the renamed set.
        var prefix = $"p{linkedStep}_";
        var merged = R.Refs.ToList();
        foreach (var r in prev.Reading.Refs)
            merged.Add(r with
            {
                Id = prefix + r.Id,
                Members = r.Members?.Select(m => prefix + m).ToList(),
                Time = r.Time is { } t ? t with { RelTo = t.RelTo is null ? null : prefix + t.RelTo } : r.Time
            });
        _merged = R with { Refs = merged };

        // Keep the model's continuation step and borrow the previous turn's args; without a step,
        // synthesize one from the linked step.
        var step = steps.Count > 0
            ? steps[0]
            : new AssistantStep(1, linked.Action, null, null, null, false, null, [], R.Conf, null, null);

        var args = step.Args.ToList();
        // The step's own args win by name. Only names it lacks are borrowed, with their ref ids
        // prefixed to point at the merged copies.
        foreach (var a in linked.Args)
            if (args.All(x => x.Name != a.Name))
                args.Add(new AssistantArg(a.Name, a.Ref is null ? null : prefix + a.Ref, a.Refs?.Select(x => prefix + x).ToList(), a.Value));

        // Keep the step's own action when it is known; copy theirs only as a fallback for synthesized steps.
        var continued = step with
        {
            Action = AssistantActionCatalog.IsKnown(step.Action) && steps.Count > 0 ? step.Action : linked.Action,
            On = step.On ?? (linked.On is null or "selection" ? linked.On : prefix + linked.On), Scope = step.Scope ?? linked.Scope, Args = args,
            Gloss = step.Gloss ?? linked.Gloss
        };
        // Only the first step becomes the continuation; later steps pass through unchanged.
        return [continued, .. steps.Skip(1)];
    }

    private bool HasOwnFilters(AssistantStep step, AssistantStep previous)
    {
        foreach (var a in step.Args.Where(a => FilterArgs.Contains(a.Name) && (a.Ref is not null || a.Refs?.Count > 0)))
        {
            var ids = a.Refs ?? (a.Ref is null ? [] : [a.Ref]);
            var keys = ids.Select(R.Ref).OfType<AssistantRef>()
                .Select(r => TextMatch.Key(r.Norm ?? r.Text))
                .Where(k => k.Length > 0)
                .ToList();
            var theirs = previous.Args.Where(p => p.Name == a.Name)
                .SelectMany(p => p.Refs ?? (p.Ref is null ? [] : [p.Ref]))
                .Select(id => _ctx.Last(Now)?.Reading.Ref(id))
                .OfType<AssistantRef>()
                .SelectMany(static r => new[] { TextMatch.Key(r.Norm), TextMatch.Key(r.Text) })
                .ToHashSet(StringComparer.Ordinal);
            // Any filter with no usable key, or with a key the previous step did not filter on,
            // counts as this step's own filter. The previous keys include both the Norm and the
            // Text forms, so either spelling matches.
            if (keys.Count == 0 || keys.Any(k => !theirs.Contains(k))) return true;
        }

        // A non-pronoun target ref with a time or a thread names this turn's topic even when the
        // step carries no filter; a pronoun still defers to the previous set.
        var targetRef = step.On is null or "selection" ? null : R.Ref(step.On);
        // A pronoun target still defers to the previous set even with a time or thread.
        return targetRef is { By: not "pronoun" }
            && (targetRef.Time is not null || !string.IsNullOrEmpty(targetRef.Props?.Thread));
    }

    private bool ItemPointsBack(AssistantStep step)
    {
        // A selection, a pronoun or an unquoted target points back; a quoted theme is a fresh
        // search unless it is a short phrase with no item type and no quoted topic.
        if (step.On == "selection") return true;
        var target = step.On is null ? null : R.Ref(step.On);
        if (target is null || target.By == "pronoun") return true;
        // A target whose text the user did not quote points back.
        if (!TextMatch.Quoted(_t.Request.Text, target.Text)) return true;
        // A short quoted phrase with no item type is taken as a fresh search only when its topic
        // is also quoted.
        if (TextMatch.Words(target.Text).Length <= 3
            && string.IsNullOrEmpty(target.Props?.ItemType))
            return string.IsNullOrEmpty(target.Props?.Topic)
                || !TextMatch.Quoted(_t.Request.Text, target.Props.Topic);

        return false;
    }

    /// <summary>
    /// Synthetic refs take precedence. Otherwise the merged reading is used once a continuation has
    /// built it.
    /// </summary>
    private AssistantRef? Ref(string? id)
        => id is null || !_synthetic.TryGetValue(id, out var synthetic) ? (_merged ?? R).Ref(id) : synthetic;

    private IEnumerable<AssistantRef> Refs(AssistantStep step, string name)
    {
        foreach (var id in step.RefIds(name))
            if (Ref(id) is { } r) yield return r;
    }

    // A group expands to its members; any other ref stands for itself.
    private IEnumerable<AssistantRef> Expand(AssistantRef r)
    {
        // An empty member list is treated as an ordinary ref. Member ids that do not resolve are
        // dropped.
        if (r.Members is { Count: > 0 } ids)
        {
            foreach (var m in ids)
                if (Ref(m) is { } x) yield return x;
        }
        else
            yield return r;
    }

    private async Task<ResolvedStep> ResolveStepAsync(AssistantStep step, CancellationToken ct)
    {
        step = LinkPronounToEarlierFind(step);
        var (action, chosen) = await ResolveAsync(step, ct).ConfigureAwait(false);
        step = chosen;

        if (action is AgentAction.AddContactToList or AgentAction.RemoveContactFromList)
            await TryGroupEditAsync(step, action == AgentAction.AddContactToList, ct).ConfigureAwait(false);

        var scope = await ResolveAccountScopeAsync(step, action, ct).ConfigureAwait(false);
        _scopes[step.N] = scope;

        int? count = null;
        int? dependsOn = step.From?.Step;
        string? linkPart = step.From?.Part;
        StepTarget target;

        if (step.From is { } link)
        {
            // An inherited scope replaces only an all-accounts scope, never one the step narrowed
            // itself.
            if (_scopes.TryGetValue(link.Step, out var linkedScope) && scope.IsAll)
                scope = linkedScope;

            // A step taking an earlier step's items acts on those items directly when they are
            // all of the kind this action works on.
            if (link.Part == "items"
                && !ActionCatalog.Creates(action)
                && _resolved.TryGetValue(link.Step, out var earlier)
                && ItemsOf(earlier.Target) is { Count: > 0 } items
                && ActionCatalog.ItemKindOf(action) is { } wanted
                && items.All(i => i.Kind == wanted || wanted == ItemKind.Draft && i.Kind == ItemKind.Mail))
            {
                target = ItemsTarget(wanted, items);
                count = items.Count;
                // The items are copied straight into the target, so the step no longer waits on
                // the earlier one at run time.
                dependsOn = null;
                linkPart = null;
            }
            else
                target = new StepTarget.FromStep(link.Step, link.Part);
        }
        else
        {
            (target, count) = await TargetOfAsync(step, action, scope, ct).ConfigureAwait(false);
        }

        // Acting on mails from one account narrows an all-accounts scope to that account, which
        // risk and args resolution then see.
        if (target is StepTarget.Mails { AccountId: { } accountId } && scope.IsAll)
            scope = AccountScope.Of(accountId);
        _scopes[step.N] = scope;

        var args = await ResolveStepAsync(step, action, scope, ct).ConfigureAwait(false);
        var assessment = PlanPolicy.Assess(action, target, args, count, _index);
        var resolved = new ResolvedStep(step.N, action, target, args, dependsOn, linkPart,
            assessment.Risk, assessment.NeedsConfirmation || _switchedRisky.Contains(step.N),
            step.Gloss, count, assessment.Permanent);
        // Recorded so a later step linked by "items" can take this step's items.
        _resolved[step.N] = resolved;
        return resolved;
    }

    // "Email them" after a find: when every recipient or attendee ref is a pronoun and no one
    // was named before, the step takes its people from the latest earlier find.
    private AssistantStep LinkPronounToEarlierFind(AssistantStep step)
    {
        // Step 1 has no earlier find to borrow from. Once people have been named in context,
        // pronouns resolve against them instead.
        if (step.N == 1 || step.From is not null || _ctx.LastPeople(Now, null).Count > 0)
            return step;

        var pronounArgs = step.Args
            .Where(a => a.Name is "to" or "attendees"
                && (a.Refs ?? (a.Ref is null ? [] : [a.Ref])).Any()
                && (a.Refs ?? (a.Ref is null ? [] : [a.Ref]))
                    .Select(Ref)
                    .All(r => r is not null && r.By == "pronoun"))
            .ToList();
        if (pronounArgs.Count == 0)
            return step;

        // The latest earlier find is used, not the first.
        var find = R.Steps.LastOrDefault(s => s.N < step.N && AssistantActionCatalog.IsFind(s.Action));
        if (find is null)
            return step;

        // A contact search yields people; any other find supplies its senders.
        var part = ReadingValidator.ToAction(find.Action) == AgentAction.FindContacts ? "people" : "sender";
        return step with
        {
            From = new AssistantStepLink(find.N, part),
            On = null,
            Args = step.Args.Where(a => !pronounArgs.Contains(a)).ToList()
        };
    }

    private static IReadOnlyList<ItemRef>? ItemsOf(StepTarget target) => target switch
    {
        StepTarget.MailItems mail => mail.Items,
        StepTarget.EventItems events => events.Items,
        StepTarget.TaskItems tasks => tasks.Items,
        StepTarget.ContactItems contacts => contacts.Items,
        _ => null
    };

    /// <summary>
    /// Any kind other than event, task or contact is treated as mail.
    /// </summary>
    private static StepTarget ItemsTarget(ItemKind kind, IReadOnlyList<ItemRef> items) => kind switch
    {
        ItemKind.Event => new StepTarget.EventItems(items),
        ItemKind.Task => new StepTarget.TaskItems(items),
        ItemKind.Contact => new StepTarget.ContactItems(items),
        _ => new StepTarget.MailItems(items)
    };

    // Refs of a kind that no step, argument or group refers to.
    private List<AssistantRef> OrphanRefs(string kind)
        => R.Refs
            .Where(r => r.Kind == kind
                && !R.Steps.Any(s => s.On == r.Id
                    || s.Args.Any(a => a.Ref == r.Id || (a.Refs?.Contains(r.Id) ?? false)))
                && !R.Refs.Any(x => x.Members?.Contains(r.Id) ?? false))
            .ToList();
}
