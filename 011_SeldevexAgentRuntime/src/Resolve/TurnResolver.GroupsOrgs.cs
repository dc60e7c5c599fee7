using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
    #region people

    // people ref = the role's bindings, else every non-sender binding of this turn
    private PeopleResult ResolvePronoun(AssistantStep step, AssistantRef r, string field, bool throwWhenUnbound = true)
    {
        // The role's own list wins even when other roles are bound; only an empty or missing role
        // falls back to every non-sender binding, deduplicated case-insensitively by address so
        // one person named under two roles counts once.
        var unique = (_t.People.TryGetValue(r.Role ?? "to", out var roleList) && roleList.Count > 0
                ? roleList
                : _t.People.Where((KeyValuePair<string, List<Plan.Recipient>> kv) => kv.Key != "sender").SelectMany((KeyValuePair<string, List<Plan.Recipient>> kv) => kv.Value).DistinctBy((Plan.Recipient p) => p.Address.ToLowerInvariant())
                .ToList())
            .ToList();

        // Nothing yet this turn ("… and reply to them" inside the very request that named them) → the memory's most-recent recipients.
        if (unique.Count == 0) unique = _ctx.LastPeople(Now, r.Role).ToList();

        if (unique.Count == 0)
        {
            // The senders of the current selection.
            var sel = _t.Request.Selection;
            // Last resort after this turn and memory, so a selection never overrides people
            // already named or remembered.
            if (sel is { Senders.Count: > 0 }) unique = sel.Senders.ToList();
        }

        if (unique.Count == 1) return new PeopleResult(unique);
        // Checked before the throw so callers that pass false get an empty result instead of a
        // NeedsPreviousRequest message.
        if (unique.Count == 0 && !throwWhenUnbound) return PeopleResult.Empty; // Bare "to x": the rest of the clause may still supply it.
        if (unique.Count == 0) throw new TurnMessageException(AgentMessageKind.NeedsPreviousRequest, SaidAs(r));

        // >1: the model said "them" but several recipients are in play — ask which.
        var candidates = unique.Select((Plan.Recipient b) => ContactCandidate(b.Address, b.Name, 0.5)).ToList();
        // Only Contact picks become recipients; any other kind the user chooses in the box is
        // dropped here, so an answer can legitimately yield an empty list.
        return new PeopleResult(Consume(step.N, field, ClarificationKind.PickPerson, SaidAs(r), candidates, many: true, searchable: true).Chosen.Where((Candidate c) => c.Ref.Kind == Plan.ItemKind.Contact).Select((Func<Candidate, Plan.Recipient>)ToRecipient).ToList());
    }

    // Group ref → saved team → an inline members list → ask
    private async Task<PeopleResult> ResolveGroupAsync(AssistantStep step, AssistantRef r, string field, PersonUse use, CancellationToken ct)
    {
        if (r.By == "name")
        {
            // first: a named team ("my friends", "friends") → stored members.
            var team = _brain.Find(BrainEntryKind.Group).FirstOrDefault((BrainEntry g) => ConceptMatches(g.Subject.Text, r));
            if (team != null)
            {
                // Members are stored as ItemRef keys; entries that fail to parse are skipped, and
                // the display name comes from a remembered person, else null.
                var byTeam = team.Members.Select(Plan.ItemRef.Parse).OfType<Plan.ItemRef>().Select(m => new Plan.Recipient(m.Id, MemberName(m.Id))).ToList();
                // An empty stored team falls through to the members list and then to asking,
                // rather than returning nobody.
                if (byTeam.Count > 0) return new PeopleResult(byTeam);
            }
        }
        // An inline members list → resolve each against the people memory ("to him and frodo" is the same shape in the argument language).
        if (r.Members is { Count: > 0 })
        {
            var all = new List<Plan.Recipient>();
            var words = new List<string>();
            var i = 0;
            foreach (var m in r.Members)
            {
                if (Ref(m) is not { } mr) continue;
                // Each member gets its own field suffix (field.0, field.1…) so clarifications for
                // different members never collide; the index only advances for members that parse.
                var one = await ResolvePersonAsync(step, mr, $"{field}.{i++}", use, ct).ConfigureAwait(false);
                all.AddRange(one.People);
                if (one.Words != null) words.Add(one.Words);
            }
            // Words from members that stayed unresolved are joined with spaces; null when every
            // member resolved to people.
            return new PeopleResult(all, words.Count == 0 ? null : string.Join(" ", words));
        }

        // "my team" → check the brain before asking; the whole contact book is one click away ("whole people book" choice).
        var concept = TextMatch.Fold(r.Norm);
        // Same lookup as the by-name branch, but reached for any ref style, so "my team" described
        // rather than named still finds a saved group.
        var group = _brain.Find(BrainEntryKind.Group).FirstOrDefault((BrainEntry g) => ConceptMatches(g.Subject.Text, r));
        if (group != null)
        {
            var late = group.Members.Select(Plan.ItemRef.Parse).OfType<Plan.ItemRef>().Select(m => new Plan.Recipient(m.Id, MemberName(m.Id))).ToList();
            if (late.Count > 0) return new PeopleResult(late);
        }
        // An empty query lists up to 50 contacts as the pick list; entries without an address are
        // left out since they cannot be recipients.
        var book = (await _q.SearchContactsAsync(string.Empty, 50, ct).ConfigureAwait(false)).Where(c => !string.IsNullOrWhiteSpace(c.Address))
            .Select(c => ContactCandidate(c.Address, c.Name, 0)).ToList();
        var consumed = Consume(step.N, field, ClarificationKind.PickPeople, SaidAs(r), book, many: true, searchable: true, newAddress: true);
        var recipients = consumed.Chosen.Where((Candidate c) => c.Ref.Kind == Plan.ItemKind.Contact).Select((Func<Candidate, Plan.Recipient>)ToRecipient).ToList();
        // The custom box — a typed address nobody knows counts.
        if (consumed.NewAddress is { } newAddress && TextMatch.LooksLikeAddress(newAddress)) recipients.Add(new Plan.Recipient(newAddress.Trim()));
        // Thrown only after the user answered with no contact and no usable typed address.
        if (recipients.Count == 0) throw new TurnMessageException(AgentMessageKind.NothingMatched, SaidAs(r));
        // Stored as semicolon-separated contact keys so the next "my team" returns these members
        // without asking; learned only when the phrase folds to a concept.
        if (TextMatch.IsConcept(concept)) Learn(BrainEntryKind.Group, BrainSubject.Concept(concept), string.Join(';', recipients.Select(p => Plan.ItemRef.Contact(p.Address).Key)), BrainSource.Pick, r.Text, false);
        return new PeopleResult(recipients);
    }

    private string MemberName(string address) => _brain.Entries.FirstOrDefault((BrainEntry e) => e.Subject.Type == BrainSubjectType.Contact && string.Equals(e.Subject.Address, address, StringComparison.OrdinalIgnoreCase) && e.Subject.Name != null)?.Subject.Name;

    #endregion

    #region org

    // org ref → the open vocabulary (remembered label → sender keys → sender search) → ONE choice over senders ONLY.
    // Never a member roster and never another scope's own nicknames. Address lists are returned AS lists.
    private async Task<OrgResult> ResolveOrgFilterAsync(AssistantStep step, AssistantRef r, string field, CancellationToken ct)
    {
        var concept = TextMatch.Fold(r.Norm);
        var phrase = TextMatch.Key(r.Norm ?? r.Text);
        var candidates = new List<Candidate>();
        // Every remembered label that matches, concept or said — several labels for one org merge, they never contradict.
        foreach (var label in _brain.Find(BrainEntryKind.SenderLabel).Where(e => e.Subject.Address != null && (ConceptMatches(e.Value, r) || e.SaidAs.Any(s => TextMatch.Same(s, r.Text)))))
            candidates.Add(SenderCandidate(label.Subject.Address, label.Subject.Name, 1.0));
        // A concept's remembered org OR a said word's last pick beats any guesswork below.
        if (_brain.FindPick(phrase, Plan.ItemKind.Sender) is { } remembered && Plan.ItemRef.Parse(remembered.Value) is { } pinned
            && !candidates.Any(c => c.Exact)) candidates.Add(SenderCandidate(pinned.Id, remembered.Subject.Name, 0.95));
        // A full address or bare domain in the phrase is taken as-is; a domain keeps its folded
        // form so ToOrg later treats it as a domain rather than an address.
        if (TextMatch.LooksLikeAddress(r.Norm)) candidates.Add(SenderCandidate(r.Norm.Trim(), null, 1.0));
        else if (TextMatch.LooksLikeDomain(r.Norm)) candidates.Add(SenderCandidate(concept, null, 0.95));
        else if (r.Props?.Domain is { } domain && TextMatch.LooksLikeDomain(domain)) candidates.Add(SenderCandidate(TextMatch.Fold(domain), null, 0.95));

        // Sender search runs only when nothing else matched and the folded phrase has at least two
        // characters, so one-letter words never trigger a search.
        if (candidates.Count == 0 && concept.Length >= 2)
        {
            foreach (var sender in await _q.SearchSendersAsync(r.Norm ?? r.Text ?? "", 20, ct).ConfigureAwait(false))
            {
                // A first domain word equal to the concept (e.g. "acme" for acme.com) scores 0.95
                // and yields the domain; a looser substring hit scores 0.7 and yields the single
                // address.
                if (((TextMatch.Words(sender.Domain).FirstOrDefault() ?? "") == concept || TextMatch.Fold(sender.Domain) == concept)) candidates.Add(SenderCandidate(sender.Domain, sender.Name, 0.95, false));
                else if (TextMatch.Contains(sender.Name, concept) || TextMatch.Contains(sender.Domain, concept) || TextMatch.Contains(sender.Address, concept)) candidates.Add(SenderCandidate(sender.Address, sender.Name, 0.7, false));
            }
        }

        // Unique needs a candidate at 0.7 or above that leads the rest by at least 0.3.
        var (d, best, ranked) = Ranking.Decide(candidates, 0.7, 0.3);
        if (d == Decision.Resolved) return ToOrg(best);
        // Nothing found for a plain name: no question, the phrase goes on as words.
        if (d == Decision.None && r.By != "description") return new OrgResult([], [], r.Norm ?? r.Text);
        // Otherwise ask which sender, with room to type a new address.
        var answer = Consume(step.N, field, ClarificationKind.PickSender, SaidAs(r), ranked, many: false, searchable: true, newAddress: true, filter: r.Norm ?? r.Text);
        // A chosen sender wins over a typed address; the typed text is trimmed but not checked for
        // address shape here.
        if (answer.Chosen.FirstOrDefault((Candidate c) => c.Ref.Kind == Plan.ItemKind.Sender) is not { } picked)
            picked = answer.NewAddress is { } newAddress ? SenderCandidate(newAddress.Trim(), null) : null;
        // No pick and no typed address: the phrase continues as free words, same as a plain name
        // with no match.
        if (picked is null) return new OrgResult([], [], r.Norm ?? r.Text);
        // A description becomes a SenderLabel keyed by the concept; otherwise the exact said
        // phrase is pinned as a sender Pick. The name is omitted when it only repeats the id.
        if (r.By == "description" && TextMatch.IsConcept(r.Norm)) Learn(BrainEntryKind.SenderLabel, BrainSubject.Org(picked.Ref.Id, picked.Title == picked.Ref.Id ? null : picked.Title), concept, BrainSource.Pick, r.Text, false);
        else if (phrase.Length > 0) Learn(BrainEntryKind.Pick, BrainSubject.Words(phrase, Plan.ItemKind.Sender), picked.Ref.Key, BrainSource.Pick, r.Text, false);
        return ToOrg(picked);
    }

    /// <summary>
    /// An id shaped like an address filters by address; anything else is treated as a domain.
    /// </summary>
    private static OrgResult ToOrg(Candidate c) => TextMatch.LooksLikeAddress(c.Ref.Id) ? new OrgResult([c.Ref.Id], [], null) : new OrgResult([], [c.Ref.Id], null);
    private async Task<PeopleResult> ResolveOrgAsync(AssistantStep step, AssistantRef r, string field, PersonUse use, CancellationToken ct)
    {
        var org = await ResolveOrgFilterAsync(step, r, field, ct).ConfigureAwait(false);
        // Only address results become recipients; a domain alone cannot be sent to, so it falls
        // through.
        if (org.Addresses.Count > 0) return new PeopleResult(org.Addresses.Select((string a) => new Plan.Recipient(a)).ToList());
        // Nothing to send TO: any other use takes the phrase as words.
        if (use != PersonUse.Recipient) return new PeopleResult(new List<Plan.Recipient>(), org.Words ?? r.Norm ?? r.Text);
        // No usable answer as sender-words (silence, a proper name…): the same phrase is worth one look as a person.
        return await ResolveByNameAsync(step, r, field, use, ct).ConfigureAwait(false);
    }

    #endregion

    #region the rest

    // An untyped phrase → one typed ItemRef among accounts, containers and people, or null.
    private async Task<Plan.ItemRef> ResolveUnknownAsync(AssistantStep step, AssistantRef r, string field, CancellationToken ct)
    {
        var phrase = TextMatch.Key(r.Norm ?? r.Text);
        // A remembered pick for these exact words short-circuits all searching and asking.
        if (_brain.FindPick(phrase, null) is { } pick && Plan.ItemRef.Parse(pick.Value) is { } known) return known;

        // With no kinds supplied, all three are searched.
        var kinds = r.Kinds is { Count: > 0 } ? r.Kinds : new List<string> { "account", "container", "person" };
        var byKind = new Dictionary<string, List<Candidate>>(StringComparer.Ordinal);
        foreach (var kind in kinds)
        {
            var items = kind switch
            {
                "account" => AccountCandidates(r),
                "container" => ContainerCandidates(r).ToList(),
                "person" => await NameCandidatesAsync(r, ct).ConfigureAwait(false),
                _ => [],
            };
            // Below 0.7 a candidate is dropped for its kind entirely, so a kind with only weak
            // hits never forces a kind question.
            var kept = items.Where((Candidate c) => c.Score >= 0.7).ToList();
            if (kept.Count > 0) byKind[kind] = kept;
        }
        if (byKind.Count == 0) return null;
        if (byKind.Count == 1)
        {
            // With a single kind the bar is stricter than for orgs: 0.8 and a lead of 0.25.
            var (d, best, ranked) = Ranking.Decide(byKind.Values.First(), 0.8, 0.25);
            if (d == Decision.Resolved) return best.Ref;
            var answer = Consume(step.N, field, ClarificationKind.ChooseKind, SaidAs(r), ranked, many: false);
            return RememberUnknownPick(r, phrase, answer);
        }
        // More than one KIND means exactly that — name the kinds and ask.
        List<Candidate> flat = [.. byKind.SelectMany((KeyValuePair<string, List<Candidate>> kv) => kv.Value.Select((Candidate c) => c with { Group = kv.Key })).OrderByDescending((Candidate c) => c.Score)];
        var consumed = Consume(step.N, field, ClarificationKind.ChooseKind, SaidAs(r), flat, many: false);
        return RememberUnknownPick(r, phrase, consumed);
    }

    private Plan.ItemRef RememberUnknownPick(AssistantRef r, string phrase, Consumed answer)
    {
        // Only the first chosen ref is kept; an empty answer returns null and learns nothing.
        var picked = answer.Refs.FirstOrDefault();
        if (picked is null) return null;
        // An empty phrase is never learned, since it would match any later empty phrase.
        if (phrase.Length > 0) Learn(BrainEntryKind.Pick, BrainSubject.Words(phrase, picked.Kind), picked.Key, BrainSource.Pick, r.Text, false);
        return picked;
    }

    private List<Candidate> AccountCandidates(AssistantRef r)
    {
        var concept = TextMatch.Fold(r.Norm);
        var said = TextMatch.Fold(((r.Text)));
        var list = new List<Candidate>();
        foreach (var account in _index.Accounts)
        {
            var name = TextMatch.Fold(account.Name);
            // "my gmail" after the nickname was heard once → pick straight (remembered).
            if (_brain.Find(BrainEntryKind.AccountNickname).Any((BrainEntry e) => e.Subject.AccountId == account.Id && NicknameMatches(e, r)))
            {
                // A remembered nickname is an exact hit at 1.0 and skips the weaker checks below
                // for this account.
                list.Add(new Candidate(Plan.ItemRef.Account(account.Id), account.Name, account.Address, null, 1.0, true));
                continue;
            }
            // The display name itself, as a concept or exactly as said.
            if (name.Length > 0 && (name == concept || name == said))
                list.Add(new Candidate(Plan.ItemRef.Account(account.Id), account.Name, account.Address, null, 0.9, false));
            // An address of the account, or a word of its domain OR ITS PROVIDER ("my gmail", "in hotmail").
            else if (account.AllAddresses.Any((string x) => TextMatch.Same(x, r.Norm) || TextMatch.Same(x, r.Text)))
                list.Add(new Candidate(Plan.ItemRef.Account(account.Id), account.Name, account.Address, null, 1.0, true));
            else if (TextMatch.Words(r.Norm ?? r.Text).Any((string w) => w == TextMatch.Fold(account.Account.ProviderType.ToString()) || TextMatch.Words(TextMatch.Domain(account.Address)).Contains(w)))
                list.Add(new Candidate(Plan.ItemRef.Account(account.Id), account.Name, account.Address, null, 0.8, false));
        }
        // An account adds at most one candidate, from the first rule that matches.
        return list;
    }

    #endregion
}
