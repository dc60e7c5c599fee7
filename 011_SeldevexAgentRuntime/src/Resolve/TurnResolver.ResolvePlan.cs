using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Policy;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
    /// <summary>
    /// Resolves every parsed step in order, expands extra argument sets into numbered copies, and
    /// falls back to an undo of the last recorded changes when nothing else resolved.
    /// </summary>
    public async Task<ResolvedPlan> ResolveAsync(CancellationToken ct)
    {
        await ResolveMemoryAsync(ct).ConfigureAwait(false);

        var resolved = new List<ResolvedStep>();
        var steps = ApplyDiscourse(R.Steps);
        // Extra argument sets get numbers after the highest parsed step number, so copies never
        // collide with a parsed step.
        _lastN = steps.Count == 0 ? 0 : steps.Max(s => s.N);
        foreach (var s in steps) _draft.Add(new DraftStep(s.N, ReadingValidator.ToAction(s.Action), s.Gloss, false));

        foreach (var step in steps)
        {
            ct.ThrowIfCancellationRequested();
            var row = await ResolveStepAsync(step, ct).ConfigureAwait(false);
            resolved.Add(row);
            if (_extraArgs.TryGetValue(step.N, out var extra))
                foreach (var args in extra)
                {
                    var assessment = PlanPolicy.Assess(row.Action, row.Target, args, row.EstimatedCount, _index);
                    // Each copy is assessed again for its own arguments, but confirmation stays
                    // required whenever the original step needed it.
                    resolved.Add(row with { N = ++_lastN, Args = args, Risk = assessment.Risk, NeedsConfirmation = assessment.NeedsConfirmation || row.NeedsConfirmation, Permanent = assessment.Permanent });
                }
            var di = _draft.FindIndex(d => d.N == step.N);
            if (di >= 0) _draft[di] = _draft[di] with { Resolved = true };
        }

        // An undo with no steps targets the items touched by the most recent turn that has an
        // outcome; if that turn touched nothing, a bare system undo is emitted instead.
        if (R.Discourse?.Undo == true && resolved.Count == 0)
        {
            var last = _ctx.Turns(Now).LastOrDefault(t => t.Outcome is not null);
            var touched = last?.Outcome?.Steps.SelectMany(s => s.Touched).ToList() ?? [];
            resolved.Add(touched.Count == 0
                ? new ResolvedStep(1, AgentAction.Undo, StepTarget.None.Instance, new StepArgs.SystemArgs(null), null, null, RiskLevel.None, false, null, null)
                : new ResolvedStep(1, AgentAction.Undo, new StepTarget.MailItems(touched), StepArgs.NoArgs.Instance, null, null, RiskLevel.None, false, null, touched.Count));
        }

        var gloss = string.Join(" ", resolved.Select(s => s.Gloss).Where(g => !string.IsNullOrWhiteSpace(g)));
        // Plans read with confidence below 0.5 are flagged, and an all-blank gloss becomes null
        // rather than an empty string.
        return new ResolvedPlan(Guid.NewGuid(), resolved, gloss.Length == 0 ? null : gloss, R.Conf, R.Conf < 0.5);
    }

    private async Task<StepArgs> ResolveCreateEventAsync(AssistantStep step, AccountScope scope, CancellationToken ct)
    {
        var calendar = await ResolveCalendarForNewEventAsync(step, scope, ct).ConfigureAwait(false);
        Guid? account = calendar is null ? scope.One : calendar.AccountId;

        var peo = await ResolvePeopleAsync(step, "attendees", PersonUse.Recipient, ct, null, account).ConfigureAwait(false);
        // Only the first step picks up leftover attendees, so later steps in the same turn do not
        // receive the same people again.
        if (peo.People.Count == 0 && step.N == 1)
        {
            // Attendees the reading named but no step used, and that are not members of a named group.
            var prior = R.Refs.Where(r => r.Kind is "person" or "group" && r.Role == "attendee"
                    && !R.Steps.Any(s => s.Args.Any(a => a.Ref == r.Id || a.Refs?.Contains(r.Id) == true))
                    && !R.Refs.Any(x => x.Members?.Contains(r.Id) == true))
                .ToList();
            if (prior.Count > 0)
                peo = await ResolvePeopleAsync(step, "attendees", PersonUse.Recipient, ct, prior, account).ConfigureAwait(false);
        }

        var startRef = Refs(step, "start").FirstOrDefault();
        var rt = startRef is null ? ResolvedTime.Empty : TimeResolver.Resolve(startRef, _clock);

        var slotRef = Refs(step, "slot").FirstOrDefault();
        SlotRequest? slot = null;
        if (slotRef is not null)
        {
            var range = TimeResolver.Resolve(slotRef, _clock);
            var from = range.Start ?? Now;
            var to = range.End ?? from.Date.AddDays(7);
            // Duration comes from a positive offset first, then from the range when it spans at
            // most eight hours, otherwise 60 minutes; a 14:00 to 15:30 range gives 90.
            var minutes = slotRef.Time?.OffsetMinutes is int offset && offset > 0
                ? offset
                : range.Start is { } rs && range.End is { } re && (re - rs).TotalHours <= 8
                    ? (int)(re - rs).TotalMinutes
                    : 60;
            // A latest-first search is used when the step asks for the latest slot or the time
            // points to the past.
            var latest = step.Scope == "superlative:latest" || slotRef.Time?.Dir == "past";
            var request = new SlotRequest(from, to, minutes, latest, true, null);
            var busy = await _q.GetBusyIntervalsAsync(account, from, to, ct).ConfigureAwait(false);
            var suggested = TimeResolver.FindFreeSlot(request, busy, Now, _clock.WorkDayStart, _clock.WorkDayEnd);
            slot = request with { Suggested = suggested };
            // A found slot fills the start only when no explicit start was resolved.
            if (suggested is { } free && rt.Start is null)
                rt = new ResolvedTime(free, free.AddMinutes(minutes), false, ["time"]);
        }

        if (startRef is not null && rt.Vague)
        {
            // A vague start is confirmed against a proposal of now plus 30 minutes, rounded up,
            // and the event then lasts one hour.
            var rounded = TimeResolver.RoundUp(Now.AddMinutes(30));
            var pref = new Candidate(new ItemRef(ItemKind.Time, null, rounded.ToString("s")), rounded.ToString("yyyy-MM-dd HH:mm"), null, null, .5, false);
            var tok = Consume(step.N, "start", ClarificationKind.ConfirmTime, SaidAs(startRef), [pref], newAddress: false, searchable: false, many: false, suggested: pref).Refs.FirstOrDefault(r => r.Kind is ItemKind.Time);
            var at = tok is null ? rounded : TimeResolver.Parse(tok.Id) ?? rounded;
            rt = new ResolvedTime(at, at.AddHours(1), false, ["duration"]);
        }
        // Starts more than a day in the past are confirmed unless the user spoke of the past or
        // the event is all day; a new start keeps the original duration, or one hour without an
        // end.
        if (rt.Start is { } st && st < Now.AddDays(-1) && startRef?.Time?.Dir != "past" && !rt.AllDay)
        {
            var ask = new Candidate(new ItemRef(ItemKind.Time, null, st.ToString("s")), st.ToString("yyyy-MM-dd HH:mm"), null, null, .5, false);
            var chosen = Consume(step.N, "start", ClarificationKind.ConfirmTime, SaidAs(startRef), [ask], newAddress: false, searchable: false, many: false, suggested: ask).Refs.FirstOrDefault(r => r.Kind is ItemKind.Time);
            if (chosen is not null && TimeResolver.Parse(chosen.Id) is { } fixedS)
                rt = rt with { Start = fixedS, End = fixedS + ((rt.End ?? st.AddHours(1)) - st) };
        }

        return new StepArgs.EventArgs(calendar?.Id, ContentText(Refs(step, "title").FirstOrDefault()), rt.Start, rt.End, rt.AllDay, peo.People,
            ContentText(Refs(step, "location").FirstOrDefault()), ContentText(Refs(step, "notes").FirstOrDefault()), step.Literal("showAs"), slot, rt.Assumed);
    }
}
