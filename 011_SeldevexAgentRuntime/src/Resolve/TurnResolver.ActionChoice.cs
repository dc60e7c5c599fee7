using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
    /// <summary>
    /// Resolve a step to the action that runs: validate its candidates against what exists,
    /// take a clear winner and ask the user when candidates compete.
    /// </summary>
    public async Task<(AgentAction Action, AssistantStep Step)> ResolveAsync(AssistantStep step, CancellationToken ct)
    {
        if (ReadingValidator.ToAction(step.Action) == AgentAction.CreateReplyDraft
            && step.On == null && step.From == null && _t.Request.Selection == null)
        {
            var named = step.Arg("to");
            // Rewrite only when "to" carries references, no sender is given, and kind is absent or
            // "Reply".
            if (named is not null && (named.Ref != null || named.Refs is { Count: > 0 }) &&
                !Refs(step, "sender").Any() &&
                (step.Literal("kind") == null || string.Equals(step.Literal("kind"), "Reply", StringComparison.OrdinalIgnoreCase)))
            {
                // A group, or references that expand to more than one person, make a new draft;
                // a single recipient becomes the sender the reply answers.
                var refs = Refs(step, "to").ToList();
                // A group counts as several people even before expansion; otherwise more than one
                // expanded person does.
                var people = refs.Any(r => r.Kind == "group") || refs.SelectMany(Expand).Count() > 1;
                step = people
                    ? step with { Action = "CreateDraft", Args = step.Args.Where(a => a.Name != "kind").ToList() }
                    : step with { Args = step.Args.Where(a => a.Name != "to")
                        .Append(new AssistantArg("sender", named.Ref, named.Refs)).ToList() };
            }
        }

        // Canonicalize before deriving the action, so candidates are built from the normalized
        // step.
        step = CanonicalizeCompletion(step);
        var action = ReadingValidator.ToAction(step.Action);
        var candidates = BuildCandidates(step, action);

        // An earlier answer to this step's action question is consumed. If it matches no current
        // candidate, the step runs as planned.
        if (_t.Answers.ContainsKey($"{step.N}:action"))
        {
            var picked = Consume(step.N, "action", ClarificationKind.ChooseAction, step.Gloss ?? step.Action,
                    candidates.Select(ToOption).ToList(), false)
                .Refs.Select(r => candidates.FirstOrDefault(c => c.Matches(r))).FirstOrDefault(c => c != null);
            return picked is null ? (action, step) : (picked.Action, picked.Step);
        }

        // One candidate: nothing to validate against and nothing to choose between.
        if (candidates.Count == 1)
        {
            return (action, step);
        }

        var primary = candidates[0];
        var evidence = await StandsAsync(primary, ct).ConfigureAwait(false);
        var pair = candidates.FirstOrDefault(c => c.IsSiblingOf(primary));
        // A non-primary candidate from the reader counts as competition, so even a confident,
        // standing primary falls through to comparison.
        var primaryFromReader = candidates.Any(c => !c.Primary && c.FromReader);

        // A confident primary that stands, with no competing candidate, runs as it is.
        if (evidence.Stands && !primaryFromReader && step.Conf >= 0.6 && pair is null)
        {
            return (action, step);
        }

        var alive = new List<(ActionCandidate C, Evidence E)>();
        if (evidence.Stands)
        {
            alive.Add((primary, evidence));
        }

        foreach (var c in candidates.Skip(1))
        {
            var e = await StandsAsync(c, ct).ConfigureAwait(false);
            if (e.Stands)
            {
                alive.Add((c, e));
            }
        }

        // An update of a missing task becomes the creation of it when that candidate stands.
        if (evidence.Status == Existence.Missing
            && primary.Action == AgentAction.UpdateTask
            && alive.FirstOrDefault(x => x.C.Action == AgentAction.CreateTask) is (var draft, _) { C: not null })
        {
            return (draft.Action, draft.Step);
        }

        // When the primary's target is not the user's or cannot be checked, only candidates
        // whose target was found stay.
        var science = evidence.Status;
        // Without a confirmed target of the user's own, unverified candidates cannot win by
        // confidence alone.
        if (science is Existence.WrongRole or Existence.Impossible)
        {
            alive.RemoveAll(x => !x.E.Found);
        }

        if (pair is not null && ActionCatalog.Creates(primary.Action))
        {
            var (match, matched) = alive.FirstOrDefault(x => x.C.IsSiblingOf(primary));
            if (match != null && matched.Found)
            {
                // The sibling is the suggested answer unless it is an event update outside a
                // series whose event is not recurring.
                var suggestPair = pair.Action != AgentAction.UpdateEvent || pair.Step.Literal("series") == "true";
                if (!suggestPair)
                {
                    var thing = Thing(pair.Step);
                    suggestPair = thing is not null
                        && ((await FirstEventAsync(thing, ct, null).ConfigureAwait(false))?.Recurring ?? false);
                }

                return Ask(step, [primary, pair], suggestPair ? pair : primary);
            }

            // A sibling whose target was not found is dropped so the ranking cannot pick it.
            alive.RemoveAll(x => x.C.IsSiblingOf(primary));
        }

        // Rank by confidence, then primary before reader before others, then original order.
        var best = alive
            .OrderByDescending(x => x.C.Conf)
            .ThenBy(x => x.C.Primary ? 0 : x.C.FromReader ? 1 : 2)
            .ThenBy(x => x.C.Order)
            .Select(x => x.C)
            .ToList();
        // Nothing stands, so the step runs as planned.
        if (best.Count == 0)
        {
            return (action, step);
        }

        var top = best[0];
        if (top.Primary)
        {
            // A surviving primary runs without asking when it is the only survivor or the step
            // itself was confident (0.6 or more).
            return (best.Count == 1 || step.Conf >= 0.6 ? (action, step) : Ask(step, best, top));
        }

        if (best.Count == 1)
        {
            // A destructive or outgoing action is asked about when the primary's target could
            // not be confirmed as the user's.
            return science is Existence.WrongRole or Existence.Impossible && ActionCatalog.IsDestructiveOrOutgoing(top.Action)
                ? Ask(step, [top, primary], top)
                : Take(step, top);
        }

        // Margin baseline: the primary's confidence when it stands, otherwise the runner-up's. For
        // example, top 0.85 against a standing primary at 0.6 gives 0.25, so it is taken; against
        // 0.7 it gives 0.15, so the user is asked.
        var bestSoFar = evidence.Stands ? primary.Conf : best[1].Conf;
        if (top.Conf - bestSoFar >= 0.2)
        {
            // A destructive or outgoing winner is taken only when it acts on the same thing as a
            // standing primary.
            if (!ActionCatalog.IsDestructiveOrOutgoing(top.Action) || (evidence.Stands && SameThing(top.Step, primary.Step)))
            {
                return Take(step, top);
            }
        }
        return Ask(step, best, top);
    }
}
