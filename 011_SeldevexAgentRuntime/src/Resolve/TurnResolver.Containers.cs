using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Folders;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
    public TurnResolver(TurnState turn, DomainIndex index, AgentBrain brain, IAgentDomainQueries queries, IAgentClock clock, ConversationContext context)
    {
        _exists = new(StringComparer.Ordinal);
        _eventByTitle = new(StringComparer.Ordinal);
        _t = turn;
        _index = index;
        _brain = brain;
        _q = queries;
        _clock = clock;
        _ctx = context;
        _scopes = [];
        _asAccount = new(StringComparer.Ordinal);
        _draft = [];
        _previousItemsSteps = [];
        _synthetic = new(StringComparer.Ordinal);
        _resolved = [];
        _switchedRisky = [];
        _extraArgs = [];
    }

    private AssistantReading R => _t.Reading;

    private DateTime Now => _clock.LocalNow;

    /// <summary>
    /// Weighs the people a step names against the contact index and reports whether they plausibly
    /// exist. Any person that resolves to neither an exact match nor a score of at least 0.8 yields
    /// Missing, and a reference that is not a person at all yields Impossible.
    /// </summary>
    private async Task<Evidence> ContactExistsAsync(AssistantStep step, AssistantRef thing, CancellationToken ct)
    {
        var people = Refs(step, "person").ToList();
        // A bare reference of kind person, group or unknown counts as the only person when the
        // step names none under "person".
        if (people.Count == 0 && thing is { Kind: "person" or "group" or "unknown" })
        {
            people.Add(thing);
        }
        if (people.Count == 0)
        {
            // With nothing to check, the answer is Plausible only when no reference was given at
            // all. A reference that does not look like a person makes the contact impossible.
            return thing is null ? Evidence.Plausible : Evidence.Impossible;
        }
        var result = Evidence.Plausible;
        foreach (var p in people.SelectMany(Expand))
        {
            // A reference to the user, a pronoun or a relationship is not looked up by name, so it
            // cannot fail the check.
            if (p.Kind == "self" || p.By is "pronoun" or "self" or "relationship")
            {
                continue;
            }
            if (p.Kind is "container" or "account" or "time" or "content")
            {
                return Evidence.Impossible;
            }
            if (p is { Kind: "unknown", Kinds: { Count: > 0 } kinds } && !kinds.Contains("person"))
            {
                return Evidence.Impossible;
            }
            var candidates = await NameCandidatesAsync(p, ct).ConfigureAwait(false);
            if (!candidates.Any(c => c.Exact || c.Score >= 0.8))
            {
                return Evidence.Missing;
            }
            // Each confirmed person is folded into the result, so one Missing or Impossible ends
            // the loop before later people are checked.
            result = result.And(Evidence.Confirmed);
        }
        return result;
    }

    private static ItemKind? KindOfType(string type) => type switch
    {
        "calendar" => ItemKind.Calendar,
        "taskList" => ItemKind.TaskList,
        "category" => ItemKind.Category,
        "contactList" => ItemKind.ContactList,
        "folder" or "label" => ItemKind.Folder,
        _ => null,
    };

    /// <summary>
    /// The account group a container is listed under — the name the user would give when asking whose list it
    /// is, which is the account's own display name rather than the calendar/list/category's.
    /// </summary>
    private string GroupOf(DomainIndex.Container c) => _index.AccountName(c.AccountId);

    private Candidate ContainerToCandidate(DomainIndex.Container c, double score, bool exact) =>
        new(c.Ref, c.Name, c.Kind == ItemKind.Folder ? c.Path : c.Kind.ToString(), GroupOf(c), score, exact);

    /// <summary>
    /// The special folders, primary calendars or default task lists in scope that a well-known instance names,
    /// resolved directly by that instance rather than by text.
    /// </summary>
    private IEnumerable<DomainIndex.Container> WellKnownContainers(string wellKnown, IReadOnlyList<Guid>? scope) => wellKnown switch
    {
        _ when DomainIndex.SpecialOf(wellKnown) is { } sf => _index.SpecialFolders(sf, scope),
        "primaryCalendar" => _index.ContainersOf(ItemKind.Calendar, scope).Where(c => c.IsPrimary),
        "defaultTaskList" => _index.ContainersOf(ItemKind.TaskList, scope).Where(c => c.IsDefault),
        _ => [],
    };

    /// <summary>
    /// Turns each reference under argName into containers, in this order: unknown and account
    /// references, a clear ranked winner, and a set of well-known instances. Then come the
    /// narrowing rules for the selected account, then a set of identical near-exact names. Only
    /// when none applies is the user asked. References already taken as accounts are skipped.
    /// </summary>
    private async Task<List<DomainIndex.Container>> ResolveContainersAsync(AssistantStep step, AgentAction action, string argName, AccountScope scope, bool single = false, CancellationToken ct = default)
    {
        var result = new List<DomainIndex.Container>();
        var index = 0;
        foreach (var r in Refs(step, argName))
        {
            if (_asAccount.Contains(r.Id)) continue;
            // The first reference keeps the plain argument name and later ones get an index, for
            // example "calendar", "calendar[1]", "calendar[2]", so each clarification has its own
            // key.
            var label = index++ == 0 ? argName : $"{argName}[{index - 1}]";
            var kind = ActionCatalog.ContainerKindOf(action, argName);

            if (r.Kind == "unknown")
            {
                if (await ResolveUnknownAsync(step, r, label, ct).ConfigureAwait(false) is { } picked && _index.Containers.FirstOrDefault(c => c.Ref.Key == picked.Key) is { } c)
                    result.Add(c);
                continue;
            }
            if (r.Kind == "account")
            {
                if (await PickAccountAsync(step, r, label).ConfigureAwait(false) is { } account && _index.Primary(kind, account.Id) is { } c)
                    result.Add(c);
                continue;
            }

            // Take means the top candidate clears 0.9. The 0.2 margin decides when runners-up are
            // close enough to make it a question.
            var (decision, top, candidates) = Ranking.Decide(ContainerCandidates(r, kind, scope.Ids).ToList(), 0.9, 0.2);
            if (decision == Decision.Resolved) { result.Add(Find(top!.Ref)!); continue; }

            // A well-known name such as an inbox can stand for one container per account, so all
            // candidates are kept when several may be returned.
            if (decision == Decision.Ask && !single && r.Props?.WellKnown is not null)
            {
                result.AddRange(candidates.Select(c => Find(c.Ref)).Where(c => c is not null)!);
                continue;
            }

            // No candidate cleared the bar, but exactly one scores close enough and it lies in the scoped
            // or selected account — take it the same way a single text match is taken.
            if (decision == Decision.Ask && kind is ItemKind.Calendar or ItemKind.TaskList or ItemKind.Category)
            {
                var available = candidates.Where(c => c.Score >= 0.7).ToList();
                if (available.Count == 1 && (scope.One ?? _t.Request.Selection?.AccountId) is { } selectedAccountOne && Find(available[0].Ref) is { } wkOne && selectedAccountOne == wkOne.AccountId)
                {
                    result.Add(wkOne);
                    continue;
                }
            }

            if (decision == Decision.Ask && _t.Request.Selection?.AccountId is { } selectedAccount)
            {
                var inOne = candidates.Where(c => c.Score >= 0.95 || c.Exact)
                    .Select(c => Find(c.Ref)).OfType<DomainIndex.Container>().Where(c => c.AccountId == selectedAccount).ToList();
                if (inOne is { Count: 1 }) { result.Add(inOne[0]); continue; }
            }

            // Several accounts can hold a list with the same name, such as one "Work" calendar in
            // each. When every candidate is near-exact and their folded titles are identical, all
            // are taken instead of asking.
            if (decision == Decision.Ask && !single && candidates.All(c => c.Score >= 0.95 || c.Exact) && candidates.Select(c => TextMatch.Fold(c.Title)).Distinct().Count() == 1)
            {
                result.AddRange(candidates.Select(c => Find(c.Ref)).Where(c => c is not null)!);
                continue;
            }

            // When nothing matched, every container of the kind in scope is offered at score 0, so
            // the user can still choose. Only an empty scope is reported as unavailable.
            var offer = candidates.Count > 0 ? candidates : _index.ContainersOf(kind, scope.Ids).Select(c => ContainerToCandidate(c, 0, false)).ToList();
            if (offer.Count == 0) throw new TurnMessageException(AgentMessageKind.Unavailable, SaidAs(r));

            var picks = Consume(step.N, label, ClarificationKind.PickContainer, SaidAs(r), offer, many: false, searchable: true, newAddress: false, suggested: candidates.FirstOrDefault(), filter: r.Norm ?? r.Text).Refs.Select(Find).OfType<DomainIndex.Container>().ToList();
            if (picks.Count == 0) throw new TurnMessageException(AgentMessageKind.NothingMatched, SaidAs(r));
            foreach (var c in picks)
            {
                // What the user picked is learned. A descriptive concept becomes a synonym of the
                // container, and other wording is stored as a pick for those words.
                if (r.By == "description" && TextMatch.IsConcept(r.Norm))
                {
                    Learn(BrainEntryKind.ContainerSynonym, BrainSubject.Container(c.Kind, c.AccountId, c.Id, c.Name), TextMatch.Fold(r.Norm), BrainSource.Pick, r.Text);
                }
                else if (TextMatch.Key(r.Norm ?? r.Text) is { Length: > 0 } k)
                {
                    Learn(BrainEntryKind.Pick, BrainSubject.Words(k, c.Kind), c.Ref.Key, BrainSource.Pick, r.Text);
                }
            }
            result.AddRange(picks);
        }
        return result;
    }

    private DomainIndex.Container? Find(ItemRef r) => _index.Containers.FirstOrDefault(c => c.Ref.Key == r.Key);

    /// <summary>
    /// Picks the calendar for a new event. The order is: the named calendar, then the remembered
    /// default if it lies in scope, then primary calendars by scope, selection and current account,
    /// and finally a question.
    /// </summary>
    private async Task<DomainIndex.Container?> ResolveCalendarForNewEventAsync(AssistantStep step, AccountScope scope, CancellationToken ct)
    {
        var picks = await ResolveContainersAsync(step, AgentAction.CreateEvent, "calendar", scope, single: true, ct).ConfigureAwait(false);
        if (picks.Count > 0) return picks[0];

        if (_brain.Find(BrainEntryKind.Default).FirstOrDefault(e => e.Value.StartsWith("calendar=", StringComparison.Ordinal)) is { } entry
            && ItemRef.Parse(entry.Value[9..]) is { } r
            && Find(r) is { } c
            && (scope.IsAll || scope.Ids.Contains(c.AccountId)))
        {
            return c;
        }

        // A single account in scope decides by its primary calendar; otherwise the selected account's primary
        // calendar decides, but only when it is writable.
        if (scope.One is { } one && _index.Primary(ItemKind.Calendar, one) is { } wellKnown)
        {
            return wellKnown;
        }
        if (scope.IsAll && _t.Request.Selection?.AccountId is { } selected && _index.Primary(ItemKind.Calendar, selected) is { ReadOnly: false } current)
        {
            return current;
        }
        var inScope = _index.ContainersOf(ItemKind.Calendar, scope.Ids).Where(c => !c.ReadOnly).ToList();
        if (inScope.Count == 1)
        {
            return inScope[0];
        }
        // Writable calendars spread over a single account resolve to that account's primary
        // calendar, but only if it is writable.
        if (inScope.Select(c => c.AccountId).Distinct().ToList() is { Count: 1 } accounts && _index.Primary(ItemKind.Calendar, accounts[0]) is { ReadOnly: false } sole)
        {
            return sole;
        }

        // Still several writable calendars: fall back to the primary calendar of the current account.
        if (scope.IsAll && _t.Request.CurrentAccountId is { } mine && _index.Primary(ItemKind.Calendar, mine) is { } myCalendar)
        {
            return myCalendar;
        }

        if (inScope.Count == 0)
        {
            throw new TurnMessageException(AgentMessageKind.Unavailable, "calendar");
        }
        // The primary calendar gets a score of 0.5, so it ranks first among the choices offered.
        var calendar = Consume(step.N, "calendar", ClarificationKind.PickContainer, step.Gloss ?? "calendar",
                inScope.Select(c => ContainerToCandidate(c, c.IsPrimary ? 0.5 : 0, false)).ToList(),
                many: false, searchable: true, newAddress: false)
            .Refs.Select(Find).OfType<DomainIndex.Container>().FirstOrDefault()
            ?? throw new TurnMessageException(AgentMessageKind.NothingMatched, "calendar");
        // A choice made here is proposed as the new default, stored with the same "calendar="
        // prefix that is read above.
        _t.Proposals.Add(new BrainProposal(Guid.NewGuid(), BrainEntryKind.Default, BrainSubject.Self(), "calendar=" + calendar.Ref.Key, calendar.Name));
        return calendar;
    }

    /// <summary>
    /// Same sequence as for events, but for task lists. The account is the single scoped one or the
    /// default task account, and within it the default list or the only writable list is used.
    /// </summary>
    private async Task<DomainIndex.Container?> ResolveListForNewTaskAsync(AssistantStep step, AccountScope scope, CancellationToken ct)
    {
        var picks = await ResolveContainersAsync(step, AgentAction.CreateTask, "list", scope, single: true, ct).ConfigureAwait(false);
        if (picks.Count > 0) return picks[0];

        // "taskList=" is also 9 characters, so the same slice length applies as for calendars.
        if (_brain.Find(BrainEntryKind.Default).FirstOrDefault(e => e.Value.StartsWith("taskList=", StringComparison.Ordinal)) is { } entry
            && ItemRef.Parse(entry.Value[9..]) is { } r
            && Find(r) is { } c
            && (scope.IsAll || scope.Ids.Contains(c.AccountId)))
        {
            return c;
        }

        // A single account in scope is where the task goes; otherwise the default account for tasks.
        DomainIndex.AccountEntry? attributedAccount = scope.One is { } one ? _index.Account(one) : DefaultAccount(step, "task", step.Gloss ?? "task");
        if (attributedAccount is not null)
        {
            var lists = _index.ContainersOf(ItemKind.TaskList, [attributedAccount.Id]).Where(l => !l.ReadOnly).ToList();
            var book = lists.FirstOrDefault(l => l.IsDefault) ?? (lists.Count == 1 ? lists[0] : null);
            if (book is not null) return book;
            // When the chosen account has no writable list, the search widens to every account.
            // This happens only if that account was not explicitly scoped, or if it is the
            // selected one. An explicit scope to some other account stays narrowed and ends as
            // unavailable.
            if (lists.Count == 0 && (scope.One is null || scope.One == _t.Request.Selection?.AccountId)) attributedAccount = null;
        }

        var inScope = _index.ContainersOf(ItemKind.TaskList, attributedAccount is null ? null : [attributedAccount.Id]).Where(l => !l.ReadOnly).ToList();
        if (inScope.Count == 1)
        {
            return inScope[0];
        }
        if (inScope.Count == 0)
        {
            throw new TurnMessageException(AgentMessageKind.Unavailable, "task list");
        }

        var list = Consume(step.N, "list", ClarificationKind.PickContainer, step.Gloss ?? "list",
                inScope.Select(c => ContainerToCandidate(c, c.IsDefault ? 0.5 : 0, false)).ToList(),
                many: false, searchable: true, newAddress: false)
            .Refs.Select(Find).OfType<DomainIndex.Container>().FirstOrDefault()
            ?? throw new TurnMessageException(AgentMessageKind.NothingMatched, "list");
        _t.Proposals.Add(new BrainProposal(Guid.NewGuid(), BrainEntryKind.Default, BrainSubject.Self(), "taskList=" + list.Ref.Key, list.Name));
        return list;
    }

    private IReadOnlyList<Guid> SpecialFolderIds(SpecialFolderType special, AccountScope scope) => _index.SpecialFolders(special, scope.Ids).Select(c => c.Id).ToList();

    /// <summary>
    /// A copy of the steps drafted so far.
    /// </summary>
    public ResolvedPlanDraft Partial => new(_draft.ToList());
}
