using System.Text.Json;
using System.Text.Json.Nodes;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Conversation;
using Seldevex.Agent.Runtime.Guard;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Providers.Anthropic;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Registry;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Agent.Runtime.Skills;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

// Methods of another version of TurnResolver, moved here unchanged from TurnResolver.cs
// (ChooseActionAsync) and TurnResolver.Memory.cs (ResolveEventArgsAsync, ResolveTaskArgsAsync); nothing
// in this version calls them. ResolveMemoryAsync below is TurnResolver.Memory.cs's whole first-commit
// method, kept for its person_contact and person.contact blocks: TurnResolver.Memory.cs builds the
// method without them, since they name types and members that stand nowhere in this version
// (TurnState.Steps, ArgRefs, AssistantRef.Key/PersonKind, ItemKind.Person/Unknown, Candidate.Text,
// BrainEntryKind.PersonEmail, BrainSubject.Person, BrainSource.Suggested,
// IAgentDomainQueries.ResolvePersonAsync, ResolveStatementSubject, Record, ToContact,
// UseReturnedContact). This file is left out of the build (see the csproj).
public sealed partial class TurnResolver
{
    /// <summary>
    /// Picks the action to run for one step, rescoring with the brain or asking the user when
    /// candidates compete; a "cancel" top result always yields AgentAction.None.
    /// </summary>
    private async Task<(AgentAction Action, AssistantStep Step)> ChooseActionAsync(
        AssistantStep step, CancellationToken ct)
    {
        // Outgoing actions that do not start a fresh outgoing item skip candidate building; only
        // the brain's ranking is used.
        if (ConversationGuard.IsOutgoing(step.Action) && !StartsFreshOutgoing(step))
        {
            var rescored = await _brain.RescoreAsync(_t.Raw, step, SuggestedAction(step), step.Conf, context: _ctx.Brief(), ct: ct);
            if (rescored.Count == 0)
                return Ask(step, NoOpinion(step), default!);

            var top = rescored[0];
            if (top.Name == "cancel")
                return (AgentAction.None, step);
            // The brain overrides only if it agrees with the parsed action or scores at least 0.7;
            // e.g. a 0.69 switch is put to the user instead.
            if (top.Name == step.Action || top.Conf >= 0.7)
                return (top.Action, CanonicalizeCompletion(Rewrite(step, SuggestedAction(step), top.Action) ?? step));

            return Ask(step, NoOpinion(step), default!);
        }

        var candidates = BuildCandidates(step, SuggestedAction(step));
        // With several candidates, a step that starts a fresh outgoing item takes the creation
        // found for it rather than weighing alternatives.
        if (candidates.Count > 1 && StartsFreshOutgoing(step) && FindOutgoingCreation(step) is { } started)
            return (started.Action, CanonicalizeCompletion(started.Step));

        if (candidates.Count == 1)
            return Take(step, candidates[0]);

        if (candidates.Count == 0)
            return Ask(step, NoOpinion(step), default!);

        // If the reading listed alternatives that did not all survive as candidates and the
        // primary action is not first, the choice is put to the user rather than rescored.
        if (step.Action != candidates[0].Action
            && step.Alt is { Count: > 0 } priorAlts
            && priorAlts
                .Select(a => Enum.TryParse<AgentAction>(a.Action, out var parsed) && candidates.Any(c => c.Action == parsed))
                .Any(known => !known))
        {
            return Ask(step, NoOpinion(step), candidates.First(c => c.Primary));
        }

        var ranked = await _brain.RescoreAsync(_t.Raw, step, SuggestedAction(step), step.Conf, context: _ctx.Brief(), ct: ct);
        if (ranked.Count == 0)
            return Ask(step, NoOpinion(step), candidates.First(c => c.Primary));

        var winner = ranked[0];
        if (winner.Name == "cancel")
            return (AgentAction.None, step);

        // Candidates the brain did not name are dropped; the rest are sorted ascending by brain
        // confidence, so byName[^1] is the best.
        var byName = candidates.Where(c => ranked.Any(r => r.Name == c.Action.ToString())).ToList();
        byName.Sort((a, b) => ranked.First(r => r.Name == a.Action.ToString()).Conf
            .CompareTo(ranked.First(r => r.Name == b.Action.ToString()).Conf));

        // winner is ranked[0], which may name an action that is not a candidate; at 0.7 or more
        // the top-scored surviving candidate is taken anyway.
        if (winner.Conf >= 0.7)
            return Take(step, byName[^1]);

        // Create-versus-update ties, or fewer than two ranked candidates, are asked about without
        // surfacing the brain's suggestion.
        if (byName.Count < 2 || IsCreateUpdatePair(byName[^1].Action, byName[^2].Action))
            return Ask(step, byName.ToCandidates(this), byName[^1]);

        return Ask(step, byName.ToCandidates(this), byName[^1], SurfaceSuggest(winner));
    }

    /// <summary>An event step's arguments.</summary>
    private async Task<StepArgs> ResolveEventArgsAsync(AssistantStep step, AccountScope scope, CancellationToken ct)
    {
        var start = TimeOf(step, "start");
        var end = TimeOf(step, "end");
        var date = TimeOf(step, "date");

        AssistantRef? messageRef = Refs(step, "message").FirstOrDefault();
        var message = ContentText(messageRef);
        // Cross-turn revision means "use the reply I gave you", not "compose another".
        if (messageRef?.Content?.Mode == "composed"
            && messageRef.Content.Points is { Count: > 0 } composedRevision)
        {
            _t.Composes.Add(new PendingCompose(step.N, "message", composedRevision,
                "responseMessage", messageRef.Content.Language,
                messageRef.Content.Tone, messageRef.Content.Length, [], scope.One));
        }
        string? type = step.Literal("type")?.ToLowerInvariant().Replace("-", "");
        SlotRequest? slot = null;

        AssistantRef? slotRef = Refs(step, "slot").FirstOrDefault();
        if (slotRef != null)
        {
            // The model carries a window and a duration, never a minute; the free slot is computed
            // here over the busy intervals the device already holds.
            var window = TimeResolver.Resolve(slotRef, _clock);
            // An open window start falls back to now, and an open end to midnight seven days after
            // the start's date. For example, a start of Tuesday 15:00 with no end searches until
            // the following Tuesday 00:00.
            var from = window.Start ?? Now;
            var until = window.End ?? from.Date.AddDays(7);
            // A missing or non-numeric durationMinutes asks for a 60-minute slot. The
            // DurationMinutes argument below stays null in that case, so the 60 applies only to
            // the slot search.
            int minutes = step.Literal("durationMinutes") is string raw && int.TryParse(raw, out var parsed)
                ? parsed
                : 60;
            var request = new SlotRequest(
                Within: from,
                Until: until,
                DurationMinutes: minutes,
                RequireStartAfter: false,
                AdjustToWorkday: true,
                Suggested: null);
            // Busy intervals are fetched for the first scoped account only and only across the
            // searched window, so a conflict outside the window or in another account is never
            // seen.
            var busy = await _q.GetBusyIntervalsAsync(scope.One, from, until, ct);
            // Suggested may still be null when nothing fits; the request is kept anyway so the
            // window and duration travel with the step.
            slot = request with { Suggested = TimeResolver.FindFreeSlot(request, busy, Now, _clock.WorkDayStart, _clock.WorkDayEnd) };
        }

        return new StepArgs.EventChangeArgs(
            TargetDate: date.Start,
            TargetStart: start.Start,
            ShiftMinutes: Int(step.Literal("shiftMinutes")),
            DurationMinutes: Int(step.Literal("durationMinutes")),
            NewTitle: ContentText(Refs(step, "newTitle").FirstOrDefault()),
            NewLocation: ContentText(Refs(step, "newLocation").FirstOrDefault()),
            ShowAs: step.Literal("showAs"),
            RsvpResponse: step.Literal("response"),
            Message: message,
            ReminderMinutes: Int(step.Literal("reminderMinutes")),
            Series: step.Literal("series") == "true",
            Slot: slot);
    }

    private async Task<StepArgs> ResolveTaskArgsAsync(AssistantStep step, AccountScope scope, CancellationToken ct)
    {
        AssistantRef? message = Refs(step, "message").FirstOrDefault();
        if (message?.Content?.Mode == "composed"
            && message.Content.Points is { Count: > 0 } composedRevision)
        {
            // Unlike the event steps, the compose here targets the "responseMessage" argument
            // rather than "message".
            _t.Composes.Add(new PendingCompose(step.N, "responseMessage", composedRevision,
                "responseMessage", message.Content.Language,
                message.Content.Tone, message.Content.Length, [], scope.One));
        }

        AssistantRef? status = Refs(step, "status").FirstOrDefault();
        // A status reference maps to both a native status and the requested name; a status that
        // OutlookLabels cannot map leaves both null.
        RequestedStatus? definition = status == null ? null : OutlookLabels.RequestedStatus(ContentText(status));
        AssistantRef? projectRef = Refs(step, "project").FirstOrDefault();
        ResolvedProject? project = projectRef == null ? null : await ResolveProjectRefAsync(projectRef, ct);
        return new StepArgs.TaskArgs(
            Title: ContentText(Refs(step, "title").FirstOrDefault()),
            Status: definition?.Native,
            RequestedStatus: definition?.Name,
            Notes: ContentText(Refs(step, "notes").FirstOrDefault()),
            Priority: step.Literal("priority") is string priority
                && int.TryParse(priority, out var rank) ? rank : null,
            ReminderMinutes: step.Literal("reminderMinutes") is string reminder
                && int.TryParse(reminder, out var alert) ? alert : null,
            Category: step.Literal("category"),
            ProjectGuid: project?.Guid,
            ProjectName: project?.Name,
            StartDate: ResolveTimeRef(step, "startDate"),
            DueDate: ResolveTimeRef(step, "dueDate"),
            TaskList: step.Literal("taskList"));
    }

    private async Task ResolveMemoryAsync(CancellationToken ct)
    {
        foreach (AssistantMemoryStatement statement in R.Memory)
        {
            // A statement without a subject of its own falls back to the "s1" reference.
            AssistantRef subject = Ref(statement.Subject) ?? Ref("s1")!;
            if (subject.Kind == "self" && statement.Field == "account.nickname")
            {
                await ResolveAccountNicknameAsync(statement, subject, statement.Field,
                    statement.Basis == "stated", statement.SaidAs, ct);
                continue;
            }
            // A person identity is rarely stated alone. A request to use a recipient's
            // external work address also implies that the same known person is the contact
            // named by that address. Treat both explicit facts as part of one transaction.
            if (statement.Kind == "person_contact")
            {
                // Every step argument that refers to this subject becomes a person, so later
                // resolution of the steps and of this statement agrees on the kind.
                foreach (AssistantStep step in _t.Steps)
                    foreach (AssistantRef reference in ArgRefs(step.A))
                        if (reference.Id == statement.Subject && reference.Key == subject.Key)
                        {
                            reference.Kind = "person";
                            subject.Kind = "person";
                            subject.PersonKind = "person_contact";
                        }
            }
            // Resolve both sides of "person person-address"; a concrete linked peer wins,
            // otherwise the person names the address. Only take the address here when the
            // subject does not stand for a concrete account or contact of its own.
            AssistantRef? address = statement.Object is null ? null : Ref(statement.Object);
            // This path runs only for a person.contact statement about a person whose object is an
            // address with a non-empty normalized form; anything else goes on to ApplyMemoryAsync.
            if (address?.Kind == "address" && subject.Kind == "person"
                && statement.Field == "person.contact"
                && address.Norm is { } wanted && wanted.Length > 0)
            {
                // Only exact candidates of contact, person or unknown kind count as a concrete
                // match.
                static bool concrete(Candidate c) =>
                    c.Exact && c.Ref.Kind is Plan.ItemKind.Contact or Plan.ItemKind.Person or Plan.ItemKind.Unknown;
                var peer = (await NameCandidatesAsync(subject, ct)).Where(concrete).ToList();

                // A concrete peer with the matching address: save the address and move on,
                // so no extra statement overrides the address field.
                if (peer.Count > 0 && peer.Any(p => p.Text?.Equals(subject.Norm ?? subject.Text, StringComparison.OrdinalIgnoreCase) == true)
                    && TextMatch.LooksLikeAddress(wanted))
                {
                    // A subject other than "s1" that is not self points at a contact already
                    // returned, so it is reused instead of being learned as a new person email.
                    if (statement.Subject != "s1" && subject.Kind != "self")
                        UseReturnedContact(subject);
                    else
                        Learn(
                            kind: BrainEntryKind.PersonEmail,
                            subject: BrainSubject.Person(subject.Norm ?? subject.Text ?? "", subject.By),
                            value: wanted,
                            source: statement.Basis == "stated" ? BrainSource.Stated : BrainSource.Suggested);
                    continue;
                }

                var known = (await _q.ResolvePersonAsync(wanted, ct)).Where(concrete)
                    .GroupBy(c => c.Ref.Key).ToList();
                // A concrete peer wins. Otherwise the address resolves the person only when its
                // matches group under exactly one key; an empty list falls through to
                // ApplyMemoryAsync.
                var master = peer.Count > 0 ? peer
                    : known.Count == 1 ? known[0].ToList()
                    : (List<Candidate>) [];
                if (master.Count == 1)
                {
                    ResolveStatementSubject(statement.Subject, master[0]);
                    Record(ToContact(master[0]), master[0]);
                    continue;
                }
            }
            await ApplyMemoryAsync(statement, ct);
        }
    }
}
