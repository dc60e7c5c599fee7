using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// Resolves assistant's refs to Seldevex ids.
/// </summary>
public sealed partial class TurnResolver
{
    /// <summary>
    /// Takes the answer to a question this step asked, or stops the turn to ask it.
    /// </summary>
    private Consumed Consume(int stepN, string field, ClarificationKind kind, string saidAs,
                             IReadOnlyList<Candidate> options, bool many = false, bool searchable = true,
                             bool newAddress = false, Candidate suggested = null, string filter = null)
    {
        var key = stepN + ":" + field;
        // An answer is keyed by step number and field, so a step that asks twice for the same
        // field reuses the first answer.
        if (_t.Answers.TryGetValue(key, out var answer))
        {
            // A cancelled question ends the turn with a nothing-matched message rather than
            // falling back to a guess.
            if (answer.Cancelled)
                throw new TurnMessageException(AgentMessageKind.NothingMatched);

            // Keys that fail to parse are dropped, so an answer of only unreadable keys yields
            // empty lists.
            var fromDb = answer.Keys.Select(ItemRef.Parse).OfType<ItemRef>().ToList();
            // A picked key not among the options, such as one found by searching, still resolves,
            // with its id as the label, score 1 and marked exact.
            var resolved = fromDb.Select(r => options.FirstOrDefault(o => o.Ref.Key == r.Key)
                                              ?? new Candidate(r, r.Id, null, null, 1, true)).ToList();
            return new Consumed(fromDb, resolved, answer.NewAddress);
        }

        // Only the first 50 options are shown; the rest stay reachable only through search when
        // the question is searchable.
        var shown = options.Take(50).Select(o => o.ToOption()).ToList();
        var c = new Clarification(Guid.NewGuid(), stepN, field, kind, saidAs, shown, many, searchable, newAddress,
                                  suggested?.ToOption()) { Filter = filter };
        // The pending question is stored under the same key the answer lookup uses, so the retried
        // turn finds its answer here.
        _t.Pending = (key, c);
        _t.ClarificationsRaised++;
        throw new NeedsClarificationException(c);
    }

    private static string SaidAs(AssistantRef r) => r.Text ?? r.Norm ?? r.Kind;

    private void Learn(BrainEntryKind kind, BrainSubject subject, string value, BrainSource source,
                       string saidAs = null, bool replace = false)
        => _t.Learned.Add(new LearnedEntry(kind, subject, value, source, saidAs, replace));

    private void AddPeople(string role, IEnumerable<Recipient> people)
    {
        if (!_t.People.TryGetValue(role, out var list))
            _t.People[role] = list = [];
        foreach (var p in people)
            if (!list.Any(x => string.Equals(x.Address, p.Address, StringComparison.OrdinalIgnoreCase)))
                list.Add(p);
    }

    private async Task<AccountScope> ResolveAccountScopeAsync(AssistantStep step, AgentAction action, CancellationToken ct)
    {
        // Which account this step works in.
        var refs = Refs(step, "account").ToList();
        // Refs attached to no step are only claimed by the first step, so later steps never take
        // them.
        if (refs.Count == 0 && step.N == 1) refs = OrphanRefs("account");

        // A ref of unknown kind that may name an account.
        if (refs.Count == 0 && step.On is { } inAccount && inAccount != "selection" && Ref(inAccount) is { Kind: "unknown" } rn
            && (rn.Kinds ?? []).Contains("account"))
        {
            var g = await ResolveUnknownAsync(step, rn, "account", ct).ConfigureAwait(false);
            // Only an answer that turns out to be an account sets the scope; anything else falls
            // through to the container checks.
            if (g is { Kind: ItemKind.Account } c) return AccountScope.Of(c.AccountId!.Value);
        }

        if (refs.Count == 0)
        {
            // A container name that is exactly an account's name may be meant as the account.
            var named = Refs(step, "folder")
                .Concat(step.On is { } iin && iin != "selection" && Ref(iin) is { } io ? new[] { io } : [])
                .Concat(step.N == 1 ? OrphanRefs("container") : [])
                .FirstOrDefault(r => r.Kind == "container" && r.By == "name"
                    && AccountCandidates(r).Any(c => c.Exact && c.Score >= 1));
            // When a container name also matches an account exactly, the user is asked which kind
            // was meant.
            if (named is not null)
            {
                var g = await ResolveUnknownAsync(step, named with { Kind = "unknown", Kinds = ["account", "container"] }, "kind", ct)
                            .ConfigureAwait(false);
                if (g is { Kind: ItemKind.Account } c)
                {
                    // The ref is remembered as an account so it is not resolved again as a folder.
                    _asAccount.Add(named.Id);
                    return AccountScope.Of(c.AccountId!.Value);
                }
            }

            // A name that fits no container but exactly one account is taken as that account.
            foreach (var r in Refs(step, "folder")
                                .Concat(step.N == 1 ? OrphanRefs("container") : [])
                                .Where(r => r.By == "name" && r.Props?.WellKnown == null))
            {
                // A name that is a plausible container at 0.7 or more is left as a container, even
                // if it also matches an account.
                if (ContainerCandidates(r).Any(c => c.Score >= 0.7)) continue;
                var g = AccountCandidates(r).Where(c => c.Score >= 0.8).DistinctBy(c => c.Ref.Key).ToList();
                // Two or more accounts above 0.8 are ambiguous, so this ref is skipped instead of
                // asking.
                if (g.Count != 1) continue;
                _asAccount.Add(r.Id);
                return AccountScope.Of(g[0].Ref.AccountId!.Value);
            }
        }
        if (refs.Count == 0)
        {
            // A selection only narrows the scope when the step acts on it and it carries an
            // account.
            if (step.On == "selection" && _t.Request.Selection?.AccountId is { } sa)
                return AccountScope.Of(sa);
            return AccountScope.All;
        }

        var ids = new List<Guid>();
        foreach (var r in refs)
        {
            // A ref meaning all accounts wins over any named ones in the same step.
            if (r.By == "all") return AccountScope.All;
            if (await PickAccountAsync(step, r, "account").ConfigureAwait(false) is { } a) ids.Add(a.Id);
        }
        // If none of the account refs resolved, the step works across all accounts rather than
        // none.
        return ids.Count == 0 ? AccountScope.All : new AccountScope(ids.Distinct().ToList());
    }

    /// <summary>
    /// The account to act in when the user didn't say which of several: what they told us before,
    /// what they currently have selected, the current account, and otherwise asks.
    /// </summary>
    private DomainIndex.AccountEntry DefaultAccount(AssistantStep step, string use, string saidAs)
    {
        // A saved default is stored as "use=key", for example "task=" followed by the account ref
        // key; it only counts if that account still exists.
        if (_brain.Find(BrainEntryKind.Default).FirstOrDefault(e => e.Value.StartsWith(use + "=", StringComparison.Ordinal)) is { } saved
            && ItemRef.Parse(saved.Value[(use.Length + 1)..]) is { } saved0 && _index.Account(saved0.AccountId) is { } saved1)
            return saved1;

        // Only accounts that can hold the item are offered: task accounts need a task list,
        // calendar accounts a writable calendar.
        var accounts = _index.Accounts.Where(a => use switch
        {
            "task" => a.TaskLists.Count > 0,
            "calendar" => a.Calendars.Any(c => !c.IsReadOnly),
            _ => true
        }).ToList();

        // The selection never asks: standing where the user is working is the account meant.
        if (_t.Request.Selection?.AccountId is { } selected && accounts.FirstOrDefault(a => a.Id == selected) is { } fromSel0)
            return fromSel0;

        // The current account is used only if it can hold the item; otherwise the choice continues
        // below.
        if (_t.Request.CurrentAccountId is { } cur && accounts.FirstOrDefault(a => a.Id == cur) is { } fromCur0)
            return fromCur0;
        if (accounts.Count == 1) return accounts[0];
        // Null means no account can hold this kind of item.
        if (accounts.Count == 0) return null;

        var options = accounts.Select(a => new Candidate(ItemRef.Account(a.Id), a.Name, a.Address, null, 0, false)).ToList();
        var pick = Consume(step.N, "account", ClarificationKind.PickAccount, saidAs, options, searchable: false).Refs
                        .Select(x => _index.Account(x.AccountId)).FirstOrDefault(x => x is not null);
        if (pick is null) return null;

        // The user's pick is proposed as the saved default for this use, in the same "use=key"
        // form read above.
        _t.Proposals.Add(new BrainProposal(Guid.NewGuid(), BrainEntryKind.Default, BrainSubject.Self(), use + "=" + ItemRef.Account(pick.Id).Key, saidAs));
        return pick;
    }

    private AssistantRef Item(AssistantStep step) => step.On switch
    {
        null when step.N == 1 && step.From is null => OrphanRefs("item").FirstOrDefault(),
        null or "selection" => null,
        _ => Ref(step.On)
    };

    /// <summary>
    /// Narrows a set to the position or count a scope names; null when the named position isn't there.
    /// </summary>
    private static IReadOnlyList<ItemRef> ScopeOf(string scope, IReadOnlyList<ItemRef> items)
    {
        if (scope == null || items.Count == 0) return items;
        // Ordinals are 1-based: "ordinal:2" on three items gives the second; "ordinal:0" or
        // "ordinal:4" gives null.
        if (scope.StartsWith("ordinal:", StringComparison.Ordinal) && int.TryParse(scope["ordinal:".Length..], out var n))
            return n < 1 || n > items.Count ? null : [items[n - 1]];
        // A count larger than the set just returns the whole set; a count below 1 falls through
        // and keeps every item.
        if (scope.StartsWith("count:", StringComparison.Ordinal) && int.TryParse(scope["count:".Length..], out var c) && c >= 1)
            return items.Take(c).ToList();
        // Items are taken to be ordered newest first, so latest is the first and oldest the last.
        return scope switch
        {
            "superlative:latest" => [items[0]],
            "superlative:oldest" => [items[^1]],
            _ => items
        };
    }

    private static bool IsPositional(string scope)
        => scope is "superlative:latest" or "superlative:oldest"
           || scope is { } s && (s.StartsWith("ordinal:", StringComparison.Ordinal) || s.StartsWith("count:", StringComparison.Ordinal));

    /// <summary>
    /// Narrows a set of things to the part the step named, as a target. Throws when the named
    /// position isn't there.
    /// </summary>
    private static (StepTarget Target, int? Limit) PartOf(AssistantStep step, ItemKind kind, IReadOnlyList<ItemRef> items)
    {
        // A missing position ends the turn with the step's gloss so the message can say what was
        // not found.
        var part = ScopeOf(step.Scope, items)
                   ?? throw new TurnMessageException(AgentMessageKind.NothingMatched, step.Gloss);
        return (ItemsTarget(kind, part), part.Count);
    }

    /// <summary>How many of a set a reading asks for, or 0 for the lot of them.</summary>
    private static int LimitOf(string scope)
        => scope == null ? 0
         : scope.StartsWith("count:", StringComparison.Ordinal) ? (int.TryParse(scope["count:".Length..], out var c) ? c : 0)
         : scope is "superlative:latest" or "superlative:oldest" or "one" ? 1
         : scope.StartsWith("ordinal:", StringComparison.Ordinal) ? (int.TryParse(scope["ordinal:".Length..], out var n) ? n : 0)
         : 0;

    /// <summary>
    /// What a ref says: its content's text, else its content's points one per line, else its text.
    /// </summary>
    private static string ContentText(AssistantRef r)
        => r is null ? null
         : string.IsNullOrWhiteSpace(r.Content?.Text)
             ? (r.Content?.Points is { Count: > 0 } points ? string.Join("\n", points) : r.Text)
             : r.Content.Text;

    private ResolvedTime TimeOf(AssistantStep step, string argName)
    {
        var r = Refs(step, argName).FirstOrDefault();
        return r is null ? ResolvedTime.Empty : TimeResolver.Resolve(r, _clock);
    }

    private (DateTime? Start, DateTime? End) Period(AssistantStep step, string argName, AssistantRef item)
    {
        var t = TimeOf(step, argName);
        // A step with no time argument borrows the time carried by the item it acts on.
        if (t.Start == null && t.End == null && item?.Time != null) t = TimeResolver.Resolve(item, _clock);
        if (t.Start == null && t.End == null)
        {
            // A time the reading left unattached to any step.
            var g = R.Refs.FirstOrDefault(r => r.Kind == "time"
                && !R.Steps.Any(s => s.Args.Any(a => a.Ref == r.Id || (a.Refs?.Contains(r.Id) ?? false))));
            // A loose time is only used by the first step, matching how other unattached refs are
            // claimed.
            if (g != null && step.N == 1) t = TimeResolver.Resolve(g, _clock);
        }
        // With no end, a start that is a whole day runs to the next day.
        DateTime? end = t.End;
        if (end == null && t.Start is { } s)
        {
            // An all-day start of 2024-03-05 gets an end of 2024-03-06 at midnight, covering the
            // whole day.
            if (t.AllDay) end = s.Date.AddDays(1);
            else if (s.TimeOfDay == TimeSpan.Zero) end = s.AddDays(1);   // a whole day, not an instant at midnight
        }
        // A start with a time of day and no end stays open-ended with a null end.
        return (t.Start, end);
    }

    private bool SelectionKindMatches(ItemKind kind) => _t.Request.Selection?.Kind switch
    {
        AssistantSelectionKind.Message => kind is ItemKind.Mail or ItemKind.Draft,
        AssistantSelectionKind.Event => kind == ItemKind.Event,
        AssistantSelectionKind.Task => kind == ItemKind.Task,
        AssistantSelectionKind.Contact => kind == ItemKind.Contact,
        AssistantSelectionKind.Folder => kind == ItemKind.Folder,
        _ => false
    };
}
