using System.Text.Json;
using System.Text.Json.Nodes;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;
public sealed partial class TurnResolver
{
    private readonly TurnState _t;
    private readonly DomainIndex _index;
    private readonly AgentBrain _brain;
    private readonly IAgentDomainQueries _q;
    private readonly IAgentClock _clock;
    private readonly ConversationContext _ctx;

    private readonly Dictionary<int, AccountScope> _scopes = [];
    private readonly HashSet<string> _asAccount = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, bool> _exists = [];
    private readonly Dictionary<string, AgentEventSummary> _eventByTitle = [];
    private readonly List<DraftStep> _draft = [];
    private AssistantReading _merged;
    private readonly HashSet<int> _previousItemsSteps;
    private readonly Dictionary<string, AssistantRef> _synthetic = [];
    private readonly Dictionary<int, ResolvedStep> _resolved = [];
    private readonly HashSet<int> _switchedRisky = [];
    private readonly Dictionary<int, List<StepArgs>> _extraArgs = [];

    private int _lastN;

    /// <summary>
    /// Records steps that switched away from the primary reading to a destructive or outgoing
    /// action, so they can be treated as risky later.
    /// </summary>
    private (AgentAction Action, AssistantStep Step) Take(AssistantStep step, ActionCandidate choice)
    {
        if (!choice.Primary && ActionCatalog.IsDestructiveOrOutgoing(choice.Action))
            _switchedRisky.Add(step.N);

        return (choice.Action, choice.Step);
    }

    /// <summary>
    /// Falls back to the suggested candidate when the user's answer names no listed option.
    /// </summary>
    private (AgentAction Action, AssistantStep Step) Ask(
        AssistantStep step, IReadOnlyList<ActionCandidate> options, ActionCandidate suggested)
    {
        var choice = options.Select(ToOption).ToList();
        var chosen = Consume(step.N, "action", ClarificationKind.ChooseAction,
                step.Gloss ?? step.Action, choice, false, false, false, suggested: ToOption(suggested))
            .Refs.Select(r => options.FirstOrDefault(c => c.Name == r.Id))
            .FirstOrDefault(c => c is not null) ?? suggested;

        return (chosen.Action, chosen.Step);
    }

    private static Candidate ToOption(ActionCandidate c)
        => new(new ItemRef(ItemKind.Action, null, c.Name), c.Name, null, null, c.Conf, false);

    private static bool IsCreateUpdatePair(AgentAction a, AgentAction b) =>
        (a == AgentAction.CreateTask && b == AgentAction.UpdateTask)
        || (a == AgentAction.UpdateTask && b == AgentAction.CreateTask)
        || (a == AgentAction.CreateEvent && b == AgentAction.UpdateEvent)
        || (a == AgentAction.UpdateEvent && b == AgentAction.CreateEvent);

    /// <summary>
    /// An UpdateTask that carries no real task change is turned into CompleteTask or ReopenTask; a
    /// listed alternative wins over the "completed" literal.
    /// </summary>
    private static AssistantStep CanonicalizeCompletion(AssistantStep step)
    {
        if (step.Action != "UpdateTask"
            || step.Args.Any(a => ActionCatalog.TaskChangeArgs.Contains(a.Name)))
            return step;

        var literal = step.Literal("completed");
        var coercion = (step.Alt ?? [])
            .Where(a => a.Action is "CompleteTask" or "ReopenTask")
            .OrderByDescending(a => a.Conf)
            .FirstOrDefault();
        var action = coercion?.Action ?? (literal is null
            ? null
            : string.Equals(literal, "true", StringComparison.OrdinalIgnoreCase) ? "CompleteTask" : "ReopenTask");
        if (action is null)
            return step;

        var args = step.Args.Where(a => a.Name != "completed").ToList();
        // Reopen keeps a "completed" arg with "true" as its fourth value, while CompleteTask drops
        // it entirely.
        if (action == "ReopenTask")
            args.Add(new AssistantArg("completed", null, null, "true"));

        // Confidence never drops on rewrite: the higher of the step's and the chosen alternative's
        // is kept.
        var completion = step with
        {
            Action = action, Args = args,
            Conf = Math.Max(step.Conf, coercion?.Conf ?? 0),
            Alt = step.Alt?.Where(a => a.Action != action).ToList()
        };
        return completion;
    }

    private List<ActionCandidate> BuildCandidates(AssistantStep step, AgentAction action)
    {
        // When a later step takes its input from this one, the reading's alternatives are ignored
        // and only equivalent actions are added.
        var priorFocused = R.Steps.Any(s => s.From?.Step == step.N);
        var candidates = new List<ActionCandidate> { new(action, step, step.Conf, Primary: true, FromReader: true) };
        foreach (var o in priorFocused ? [] : step.Alt ?? [])
        {
            if (!Enum.TryParse<AgentAction>(o.Action, out var alt)
                || candidates.Any(c => c.Action == alt))
                continue;
            // Alternatives that cannot be reshaped to the new action are skipped; duplicates keep
            // the first candidate seen.
            if (Rewrite(step, action, alt) is { } reshaped)
                candidates.Add(new(alt, reshaped, o.Conf, Primary: false, FromReader: true) { Order = candidates.Count });
        }

        // Equivalent actions get FromReader false and the step's own confidence, as the reading never
        // proposed them.
        foreach (var family in Equivalents(step, action))
        {
            if (candidates.Any(c => c.Action == family)) continue;
            if (Rewrite(step, action, family) is { } reshaped)
                candidates.Add(new(family, reshaped, step.Conf, Primary: false, FromReader: false) { Order = candidates.Count });
        }

        return candidates;
    }

    private static IEnumerable<AgentAction> Equivalents(AssistantStep step, AgentAction action)
    {
        var families = ActionCatalog.FamiliesOf(action).ToList();
        // Narrows the action families by the args present, e.g. an UpdateEvent with a calendar and
        // no event changes only pairs with the move-to-folder family.
        families = action switch
        {
            AgentAction.UpdateEvent when step.Arg("newTitle") is null
                => step.Arg("calendar") is null || step.Args.Any(a => ActionCatalog.EventChangeArgs.Contains(a.Name)) ? [] : families.Where(f => f.Contains(AgentAction.MoveToFolder)).ToList(),
            AgentAction.UpdateEvent
                => families.Where(f => f.Contains(AgentAction.RenameFolder)).ToList(),
            AgentAction.RespondToEvent when !string.Equals(step.Literal("response"), "Decline", StringComparison.OrdinalIgnoreCase)
                => [],
            AgentAction.UpdateTask when step.Arg("toList") is not null
                => families.Where(f => f.Contains(AgentAction.MoveToFolder)).ToList(),
            AgentAction.UpdateTask when step.Arg("newTitle") is not null
                => families.Where(f => f.Contains(AgentAction.RenameFolder)).ToList(),
            AgentAction.UpdateTask => [],
            _ => families,
        };

        var result = new List<AgentAction>();
        foreach (var a in families.SelectMany(f => f).Distinct().Where(a => a != action))
        {
            // Mail actions are offered only as equivalents of folder actions.
            if (ActionCatalog.IsMailAction(a) && !ActionCatalog.IsFolderAction(action))
                continue;

            // UpdateEvent is offered only when a new title or name is given, unless coming from a
            // folder or list rename.
            if (a == AgentAction.UpdateEvent
                && action is not (AgentAction.RenameFolder or AgentAction.RenameTaskList)
                && step.Arg("newTitle") is null
                && step.Arg("newName") is null)
                continue;

            if (a == AgentAction.UpdateTask && action is AgentAction.DeleteEvent or AgentAction.RespondToEvent)
                continue;

            result.Add(a);
        }

        // An UpdateTask whose only task-change args are true setMyDay or setImportant, with
        // setMyDay true, may also mean creating the task.
        if (action == AgentAction.UpdateTask
            && step.Args.Where(a => ActionCatalog.TaskChangeArgs.Contains(a.Name)).All(CreateCanTake)
            && step.Literal("setMyDay") == "true")
            result.Add(AgentAction.CreateTask);

        return result;
    }

    private static bool CreateCanTake(AssistantArg a) =>
        a.Name is "setMyDay" or "setImportant"
        && string.Equals(a.Value, "true", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Finds the item a step acts on: an explicit focus other than "selection", else a folder, list
    /// or title ref by target; only an unlinked first step falls back to orphan item refs.
    /// </summary>
    private AssistantRef? Thing(AssistantStep step)
    {
        var action = ReadingValidator.ToAction(step.Action);
        if (step.On is { } focus and not "selection")
            return Ref(focus);
        if (step.On is null && step.From is null)
        {
            var target = ActionCatalog.Target(action);
            if (target == "folder") return Refs(step, "folder").FirstOrDefault();
            if (target == "list") return Refs(step, "list").FirstOrDefault();
            if (ActionCatalog.Creates(action)) return Refs(step, "title").FirstOrDefault();
        }
        return step.On is null && step.N == 1 && step.From is null ? OrphanRefs("item").FirstOrDefault() : null;
    }

    /// <summary>
    /// Candidate names in priority order topic, norm, text, content; blanks and names with an empty
    /// match key are dropped and match-key duplicates keep the first.
    /// </summary>
    private static IReadOnlyList<string> NamesOf(AssistantRef r)
        => [.. new[] { r.Props?.Topic, r.Norm, r.Text, r.Content?.Text }.Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x!.Trim())
            .DistinctBy(TextMatch.Key)
            .Where(x => TextMatch.Key(x).Length > 0)];
}
