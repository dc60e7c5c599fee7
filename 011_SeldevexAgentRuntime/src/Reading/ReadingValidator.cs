using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Reading;

/// <summary>
/// Drops what the catalog does not know instead of failing the whole reading: an unknown argument,
/// a ref that points nowhere, an action with no setting or view cannot carry out what was asked.
/// The problems are collected so the trace shows what the host threw out.
/// </summary>
public static class ReadingValidator
{
    /// <returns>The reading and the names of whatever was dropped.</returns>
    public static Result Validate(AssistantReading reading)
    {
        var problems = new List<string>();
        var refs = (reading.Refs ?? []).Where(r => !string.IsNullOrEmpty(r.Id) && AssistantRefKinds.All.Contains(r.Kind)).ToList();
        var ids = refs.Select(r => r.Id).ToHashSet(StringComparer.Ordinal);
        // Rules are cleaned against the ids of every kept ref, so a rule can name any ref of the
        // reading whatever its position.
        refs = refs.Select(r => r.Kind == "rule" ? r with { Rule = CleanRule(r.Rule, ids) } : r).ToList();
        foreach (var r in refs.Where(r => r.Kind == "rule" && r.Rule is null))
            problems.Add($"ref {r.Id}: a rule without a known action");
        // Only refs whose rule survived cleaning count here, so CreateMailRule is dropped when its
        // rule lost all its actions.
        var ruleIds = refs.Where(r => r.Kind == "rule" && r.Rule is not null).Select(r => r.Id)
                          .ToHashSet(StringComparer.Ordinal);

        var steps = new List<AssistantStep>();
        // Only the first five steps are read; the problem for the rest is added once after the
        // loop.
        foreach (var step in (reading.Steps ?? []).Take(5))
        {
            var info = AssistantActionCatalog.Find(step.Action);
            if (info is null) { problems.Add($"step {step.N}: unknown action {step.Action}"); continue; }

            var args = new List<AssistantArg>();
            foreach (var a in step.Args ?? [])
            {
                if (!info.Args.Contains(a.Name, StringComparer.Ordinal))
                {
                    problems.Add($"step {step.N}: {step.Action} has no argument {a.Name}");
                    continue;
                }
                var single = a.Ref != null && ids.Contains(a.Ref) ? a.Ref : null;
                var many = a.Refs?.Where(ids.Contains).ToList();
                if (a.Ref != null && single is null) problems.Add($"step {step.N}: {a.Name} points at unknown ref {a.Ref}");
                // An argument survives only with at least one known ref or a literal, and carries
                // exactly one of them in the order single ref, ref list, literal; a literal beside
                // any known ref is discarded.
                if (single is not null || (many is { Count: > 0 }) || a.Value is not null)
                    args.Add(new AssistantArg(a.Name, single, many is { Count: > 0 } ? many : null, single is null && (many is not { Count: > 0 }) ? a.Value : null));
            }

            // These actions are useless without their key argument, so the whole step is dropped
            // rather than run half-filled.
            string? problem = step.Action switch
            {
                nameof(AgentAction.ChangeSetting) => !Enum.TryParse<AgentSetting>(Literal(args, "setting"), true, out _) ? "setting"
                                                     : Literal(args, "enabled") is "true" or "false" ? null : "enabled",
                nameof(AgentAction.OpenView) => Enum.TryParse<AgentView>(Literal(args, "view"), true, out _) ? null : "view",
                "CreateMailRule" => args.Any(a => a.Name == "rule" && a.Ref is not null && ruleIds.Contains(a.Ref)) ? null : "rule",
                _ => null
            };
            if (problem is not null) { problems.Add($"step {step.N}: {step.Action} without a known {problem}; dropped"); continue; }

            var on = step.On;
            if (on is not (null or "selection") && !ids.Contains(on)) { problems.Add($"step {step.N}: on points at unknown ref {on}"); on = null; }
            var from = step.From;
            // The link is checked against the step's number as the reading wrote it, before
            // renumbering; when an earlier step was dropped, a valid link can end up pointing at a
            // different step.
            if (from is not null && (from.Step < 1 || from.Step >= step.N || !AssistantStepLinkParts.All.Contains(from.Part)))
            { problems.Add($"step {step.N}: from must point at an earlier step with a known part"); from = null; }
            if (from is not null) on = null; // from prevails over on
            var scope = AssistantScopes.IsKnown(step.Scope) ? step.Scope : null;
            if (step.Scope is not null && scope is null) problems.Add($"step {step.N}: unknown scope {step.Scope}");
            // The rule carries its own conditions, so a step condition on CreateMailRule is
            // cleared.
            var cond = step.Action == "CreateMailRule" ? null : step.Cond;
            steps.Add(step with
            {
                N = steps.Count + 1, On = on, From = from, Scope = scope, Cond = cond,
                Args = args, Alt = step.Alt?.Where(a => AssistantActionCatalog.IsKnown(a.Action)).ToList()
            });
        }
        if ((reading.Steps?.Count ?? 0) > 5)
            problems.Add("more than five steps; the rest were dropped");

        // A memory statement must name a kept ref and a known predicate; one problem covers all
        // the statements dropped.
        var memory = (reading.Memory ?? []).Where(m => ids.Contains(m.Subject) && AssistantMemoryPredicates.All.Contains(m.Predicate)).ToList();
        if (memory.Count != (reading.Memory?.Count ?? 0)) problems.Add("memory statements with unknown subjects or predicates were dropped");

        // A link points backwards: the step it reads from must exist already when the chain runs.
        var staged = steps.Select(s => s.From is { Step: var n } && n >= s.N ? s with { From = null } : s).ToList();
        return new Result(reading with { Steps = staged, Refs = refs, Memory = memory }, problems);
    }

    /// <summary>
    /// Throws on a name the enum lacks; the match is case-sensitive, unlike the setting and view
    /// checks.
    /// </summary>
    public static AgentAction ToAction(string name) =>
        Enum.TryParse<AgentAction>(name, out var a) ? a : throw new ArgumentException($"unknown action {name}");

    static string? Literal(List<AssistantArg> args, string name) => args.Find(a => a.Name == name)?.Value;

    /// <summary>
    /// Declarations the host can parse: known fields, operators and actions, and a sender tied to a real
    /// ref. The action order of the reading survives; what cannot run is what was dropped.
    /// </summary>
    static AssistantRule? CleanRule(AssistantRule? rule, HashSet<string> ids)
    {
        if (rule is null) return null;
        var conditions = (rule.Conditions ?? [])
                         .Where(c => AssistantRuleFields.All.Contains(c.Field) && AssistantRuleOperators.All.Contains(c.Op))
                         .Select(c => c with { Ref = c.Field == "from" && c.Ref is not null && ids.Contains(c.Ref) ? c.Ref : null })
                         .Where(c => c.Ref is not null || !string.IsNullOrWhiteSpace(c.Value))
                         .Take(8).ToList();
        var actions = (rule.Actions ?? [])
                      .Where(a => AssistantRuleActions.All.Contains(a.Type))
                      .Select(a => a with { Folder = a.Type == "move" && a.Folder is not null && ids.Contains(a.Folder) ? a.Folder : null })
                      .Where(a => a.Type != "move" || a.Folder is not null)
                      .DistinctBy(a => a.Type).Take(5).ToList();
        // Any match other than any becomes all.
        return actions.Count == 0 ? null : new AssistantRule(rule.Match == "any" ? "any" : "all", conditions, actions);
    }

    public sealed record Result(AssistantReading Reading, IReadOnlyList<string> Problems);
}
