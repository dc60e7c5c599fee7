using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
    async Task<PeopleResult> ResolvePersonAsync(AssistantStep step, AssistantRef r, string field, PersonUse use, CancellationToken ct, Guid? accountId = null)
    {
        var selection = SelectionPeople(r);
        if (selection != null && selection.Count > 0)
            return new(selection, null);
        // A pronoun that does not refer to the user goes through pronoun resolution. Filters skip
        // the fallback, while other uses allow it.
        if (r.By == AssistantRefBy.Pronoun && r.Kind != AssistantRefKinds.Self)
            return use == PersonUse.Filter ? ResolvePronoun(step, r, field, throwWhenUnbound: false) : ResolvePronoun(step, r, field, throwWhenUnbound: true);
        if (r.Kind == AssistantRefKinds.Group || r.By == AssistantRefBy.Set)
            return await ResolveGroupAsync(step, r, field, use, ct).ConfigureAwait(false);
        if (r.Kind == AssistantRefKinds.Self || r.By == AssistantRefBy.Self)
        {
            // The account comes from the explicit id, then the request's current account, then the
            // first known account. With none at all the result is empty.
            var account = _index.Account(accountId) ?? _index.Account(_t.Request.CurrentAccountId) ?? _index.Accounts.FirstOrDefault();
            return account == null ? PeopleResult.Empty : new([new(account.Address, account.Account.SenderName)], null);
        }
        if (r.Kind == AssistantRefKinds.Org)
            return await ResolveOrgAsync(step, r, field, use, ct).ConfigureAwait(false);
        if (r.Kind == AssistantRefKinds.Unknown)
        {
            var resolved = await ResolveUnknownAsync(step, r, field, ct).ConfigureAwait(false);
            // An unknown ref that resolves to a contact is used as a bare address with no display
            // name.
            if (resolved is { Kind: ItemKind.Contact } contact)
                return new([new(contact.Id, null)], null);
            // Only rule senders fall back to a name search. Other uses get an empty list carrying
            // the raw phrase.
            return use == PersonUse.RuleSender
                ? await ResolveByNameAsync(step, r, field, use, ct).ConfigureAwait(false)
                : new(new List<Recipient>(), r.Norm ?? r.Text);
        }
        return r.By switch
        {
            AssistantRefBy.Relationship => await ResolveRelationshipAsync(step, r, field, ct).ConfigureAwait(false),
            AssistantRefBy.Pronoun => ResolvePronoun(step, r, field, throwWhenUnbound: true),
            _ => await ResolveByNameAsync(step, r, field, use, ct).ConfigureAwait(false)
        };
    }

    // A person ref with no selected senders falls through to symbolic resolution.
    List<Recipient>? SelectionPeople(AssistantRef r)
    {
        var selection = _t.Request.Selection;
        if (selection is not { Senders.Count: > 0 }) return null;
        if (r.Kind is AssistantRefKinds.Org or AssistantRefKinds.Account or AssistantRefKinds.Container
            or AssistantRefKinds.Time or AssistantRefKinds.Content) return null;
        var words = TextMatch.Words(r.Norm ?? r.Text);
        var usesSelection = true;
        // The check applies to phrases of 1 to 3 words where a word is a linking part, or that
        // part followed by at most two more characters.
        if (words.Length is not 0 and <= 3 && words.Any(w => AssistantStepLinkParts.All.Any(p =>
            w == p || (w.StartsWith(p, StringComparison.Ordinal) && w.Length <= p.Length + 2))))
        {
            // A short phrase made of a linking part only keeps the selection when it is a
            // pronoun with no conversation members, or an empty group set.
            if (r.By != AssistantRefBy.Pronoun ||
                _t.People.Any(kv => kv.Key is "to" or "cc" or "attendees" or "attendee" or "person" && kv.Value.Count > 0))
                usesSelection = r.Kind == AssistantRefKinds.Group && r.By == AssistantRefBy.Set &&
                                r.Members is not { Count: > 0 };
        }
        // Otherwise only a description of "the sender" means whoever is currently selected.
        if (!usesSelection &&
            !(r.Role == AssistantRoles.Sender &&
              (r.By is AssistantRefBy.Description or AssistantRefBy.Relationship) &&
              TextMatch.Same(r.Norm, "sender")))
            return null;
        // Duplicate senders differing only in letter case are collapsed, and the first one seen is
        // kept.
        return selection.Senders
            .DistinctBy(p => p.Address.ToLowerInvariant())
            .ToList();
    }

    /// <summary>
    /// The display name is dropped when the title is just the address.
    /// </summary>
    static Recipient ToRecipient(Candidate c) => new(c.Ref.Id, c.Title == c.Ref.Id ? null : c.Title);

    /// <summary>
    /// Without a usable name the address doubles as the title, and the detail field is left empty.
    /// </summary>
    static Candidate ContactCandidate(string address, string? name, double score, bool exact = false) =>
        new(ItemRef.Contact(address), string.IsNullOrWhiteSpace(name) ? address : name!,
            string.IsNullOrWhiteSpace(name) ? null : address, null, score, exact);

    async Task<List<Candidate>> NameCandidatesAsync(AssistantRef r, CancellationToken ct)
    {
        var candidates = new List<Candidate>();
        var name = r.Norm ?? r.Text ?? "";
        var words = TextMatch.Words(name);
        if (words.Length == 0) words = TextMatch.Words(r.Text);
        var key = string.Concat(words);

        // An address-shaped ref always becomes an exact candidate scoring 1, with the normalized
        // form preferred over the raw text.
        if (TextMatch.LooksLikeAddress(r.Norm) || TextMatch.LooksLikeAddress(r.Text))
        {
            var address = (TextMatch.LooksLikeAddress(r.Norm) ? r.Norm : r.Text)!.Trim();
            candidates.Add(ContactCandidate(address, null, 1, exact: true));
        }

        // Aliases match either by key or, for multi-word values, word for word.
        var aliases = _brain.Find(BrainEntryKind.PersonAlias)
            .Where(e => e.Subject.Address != null &&
                        (TextMatch.Key(e.Value) == key ||
                         (e.Value.Contains(' ') && TextMatch.Words(e.Value).SequenceEqual(words))))
            .ToList();
        foreach (var e in aliases)
            candidates.Add(ContactCandidate(e.Subject.Address!, e.Subject.Name, 1, exact: true));

        var join = _brain.FindPick(key, ItemKind.Contact);
        if (join != null && ItemRef.Parse(join.Value) is { Kind: ItemKind.Contact } jr)
        {
            // A remembered pick is added only when no address or alias already gave an exact
            // candidate, so an earlier choice never competes with a direct match.
            var alreadyExact = candidates.Any(c => c.Exact);
            if (!alreadyExact)
                candidates.Add(ContactCandidate(jr.Id, join.Subject.Name, 0.95, exact: true));
        }

        if (words.Length > 0)
        {
            var search = await _q.SearchContactsAsync(string.Join(' ', words), 50, ct).ConfigureAwait(false);
            var resolved = new List<(Candidate, bool soloLocal)>();
            foreach (var x in search)
            {
                if (string.IsNullOrWhiteSpace(x.Address))
                    continue;

                var nameTokens = TextMatch.Words(x.Name);
                var addrTokens = TextMatch.Words(TextMatch.LocalPart(x.Address));
                var score = Math.Max(TextMatch.NameScore(words, nameTokens), TextMatch.NameScore(words, addrTokens));

                // Only for descriptions: a contact with no name or local-part match still scores
                // 0.6 when its domain equals the ref's domain. A domain that only partly matches
                // is not enough.
                if (score == 0 && r.By == AssistantRefBy.Description)
                {
                    var domain = r.Props?.Domain;
                    if (domain != null && TextMatch.Domain(x.Address) == TextMatch.Fold(domain))
                        score = 0.6;
                }

                if (score == 0)
                    continue;

                var exact = score >= 1;
                if (!exact && x.IsTopCorrespondent) score += 0.2;
                if (!exact)
                {
                    var domain = r.Props?.Domain;
                    if (domain != null && TextMatch.Domain(x.Address).Contains(TextMatch.Fold(domain)))
                        score += 0.2;
                }

                var soloLocal = words.Length == 1 && !exact && nameTokens.Length > 0 && nameTokens[0] == words[0];
                // Exact hits score 1.0 and all others are capped at 0.99, so top-correspondent and
                // domain bonuses never make a partial match look exact. For example, 0.9 + 0.2 +
                // 0.2 becomes 0.99.
                resolved.Add((ContactCandidate(x.Address, x.Name, exact ? 1.0 : Math.Min(score, 0.99), exact), soloLocal));
            }
            // One non-exact hit whose first name token equals the lone search word is lifted to at
            // least 0.85. With the 0.8 threshold passed to Decide, a single partial match such as
            // one contact whose first name is the word can then be used without asking.
            if (words.Length == 1 &&
                resolved.Count(s => s.soloLocal) == 1 && resolved.Count == 1)
                resolved[0] = (resolved[0].Item1 with { Score = Math.Max(resolved[0].Item1.Score, 0.85) }, resolved[0].soloLocal);
            candidates.AddRange(resolved.Select(s => s.Item1));
        }

        return candidates;
    }

    async Task<PeopleResult> ResolveByNameAsync(AssistantStep step, AssistantRef r, string field, PersonUse use, CancellationToken ct)
    {
        // A concept description resolves directly only when exactly one sender label fits. For
        // rule senders the label's subject must also look like an address.
        if (r.By == AssistantRefBy.Description && TextMatch.IsConcept(r.Norm))
        {
            var matches = _brain.Find(BrainEntryKind.SenderLabel)
                .Where(e => e.Subject.Address != null &&
                            ConceptMatches(e.Value, r) &&
                            (use != PersonUse.RuleSender || TextMatch.LooksLikeAddress(e.Subject.Address)))
                .ToList();
            if (matches.Count == 1)
                return new([new(matches[0].Subject.Address!, matches[0].Subject.Name)], null);
        }

        var candidates = await NameCandidatesAsync(r, ct).ConfigureAwait(false);

        // Exact candidates are grouped by contact key. Several exact entries for the same person,
        // such as an address plus an alias, still count as one unambiguous match.
        var grouped = candidates.Where(c => c.Exact).GroupBy(c => c.Ref.Key).ToList();
        if (grouped.Count == 1)
        {
            // Within that one person the highest-scoring entry supplies the title, so the 1.0
            // alias title wins over the 0.95 pick title.
            var m = grouped[0].OrderByDescending(c => c.Score).First();
            if (r.By == AssistantRefBy.Description && r.Props?.Topic is { } topic &&
                TextMatch.IsConcept(topic) && !TextMatch.Quoted(m.Title, topic))
                _t.Proposals.Add(new(Guid.NewGuid(), BrainEntryKind.PersonRelation,
                    BrainSubject.Contact(m.Ref.Id, m.Title), TextMatch.Fold(topic!), SaidAs(r)));
            return new([ToRecipient(m)], null);
        }

        // Decide gets 0.8 and 0.25 as thresholds. Its outcome is either Resolved, None, or the set of
        // matching candidates passed to the clarification.
        var (decision, best, matching) = Ranking.Decide(candidates, 0.8, 0.25);
        if (decision == Decision.Resolved)
        {
            // A used match that was not exact is proposed as an alias for the phrase, so the same
            // wording resolves directly next time. Keys shorter than 2 characters are not learned.
            if (!best.Exact && best.Score < 0.999)
            {
                var key = TextMatch.Key(r.Norm ?? r.Text);
                if (key.Length >= 2)
                    _t.Proposals.Add(new(Guid.NewGuid(), BrainEntryKind.PersonAlias,
                        BrainSubject.Contact(best.Ref.Id, best.Title), key, SaidAs(r)));
            }
            else if (r.By == AssistantRefBy.Description && r.Props?.Topic is { } topic &&
                     TextMatch.IsConcept(topic) && !TextMatch.Quoted(best.Title, topic))
                _t.Proposals.Add(new(Guid.NewGuid(), BrainEntryKind.PersonRelation,
                    BrainSubject.Contact(best.Ref.Id, best.Title), TextMatch.Fold(topic!), SaidAs(r)));
            return new([ToRecipient(best)], null);
        }
        // For a filter, finding nobody yields an empty list plus the raw phrase instead of asking
        // the user.
        if (decision == Decision.None && use == PersonUse.Filter)
            return new(new List<Recipient>(), r.Norm ?? r.Text);

        // Asks the user to pick from the matching candidates. Creating a new contact is allowed,
        // and the first match is suggested.
        var consumed = Consume(step.N, field, ClarificationKind.PickPerson, SaidAs(r), matching,
            many: false, searchable: true, newAddress: true, suggested: matching.FirstOrDefault(), filter: r.Norm ?? r.Text);
        return LearnPersonPick(r, consumed, BrainEntryKind.Pick);
    }

    PeopleResult LearnPersonPick(AssistantRef r, Consumed answer, BrainEntryKind kind, string? relation = null)
    {
        var picked = answer.Chosen.Where(c => c.Ref.Kind == ItemKind.Contact).Select(ToRecipient).ToList();
        var addr = answer.NewAddress;
        // A typed new address counts only when the user chose no contact and the text looks like
        // an address.
        if (addr != null && TextMatch.LooksLikeAddress(addr) && picked.Count == 0)
            picked.Add(new(addr.Trim(), null));
        // An answer that neither names a contact nor gives a usable address ends the turn with a
        // NothingMatched message.
        if (picked.Count == 0)
            throw new TurnMessageException(AgentMessageKind.NothingMatched, SaidAs(r));

        var topic = TextMatch.Key(r.Norm ?? r.Text);
        foreach (var person in picked)
        {
            if (kind == BrainEntryKind.PersonRelation && relation is not null)
                Learn(BrainEntryKind.PersonRelation, BrainSubject.Contact(person.Address, person.Name), relation!, BrainSource.Pick, r.Text);
            else if (topic.Length > 0)
                Learn(BrainEntryKind.Pick, BrainSubject.Words(topic, ItemKind.Contact),
                    ItemRef.Contact(person.Address).Key, BrainSource.Pick, r.Text);
        }

        return new(picked, null);
    }

    Task<PeopleResult> ResolveRelationshipAsync(AssistantStep step, AssistantRef r, string field, CancellationToken ct)
    {
        var relation = TextMatch.Fold(r.Norm);
        var matches = _brain.Find(BrainEntryKind.PersonRelation, relation)
            .Where(e => e.Subject.Address != null)
            .ToList();
        // An exact relation lookup comes first, then a concept match over all learned relations.
        if (matches.Count == 0)
            matches = _brain.Find(BrainEntryKind.PersonRelation)
                .Where(e => e.Subject.Address != null && ConceptMatches(e.Value, r))
                .ToList();
        // A sender label is used only when no relation is known and exactly one label matches.
        if (matches.Count == 0)
        {
            var labels = _brain.Find(BrainEntryKind.SenderLabel)
                .Where(e => e.Subject.Address != null && ConceptMatches(e.Value, r))
                .ToList();
            if (labels.Count == 1) return Task.FromResult<PeopleResult>(new(new() { new(labels[0].Subject.Address!, labels[0].Subject.Name) }, null));
        }
        if (matches.Count == 1)
            return Task.FromResult<PeopleResult>(new([new(matches[0].Subject.Address!, matches[0].Subject.Name)], null));
        // Nothing learned yet: probe each content term for a single exact person and learn
        // the relation for that person.
        if (matches.Count == 0)
        {
            // Each pair is (the text searched as a name, the text learned as the relation). The
            // topic and the normalized form are tried both ways, and the raw text goes last.
            foreach (var (content, restored) in new[]
            {
                (r.Props?.Topic, r.Norm),
                (r.Norm, r.Props?.Topic),
                (r.Text, r.Norm)
            })
            {
                if (string.IsNullOrWhiteSpace(content)) continue;
                var folded = TextMatch.Fold(restored);
                if (!TextMatch.IsConcept(folded)) continue;
                var probe = r with { By = AssistantRefBy.Name, Norm = content, Text = content };
                // Runs the async name search synchronously, blocking this thread until it
                // finishes.
                var named = NameCandidatesAsync(probe, ct).GetAwaiter().GetResult()
                             .Where(c => c.Score >= 0.999).DistinctBy(c => c.Ref.Key).ToList();
                if (named.Count != 1) continue;
                var chosen = named[0];
                // Skips a person whose title is the relation word itself, so a contact named like
                // the concept is never learned as that relation.
                if (TextMatch.Key(chosen.Title) == TextMatch.Key(folded)) continue;
                if (TextMatch.Quoted(chosen.Title, folded)) continue;
                Learn(BrainEntryKind.PersonRelation, BrainSubject.Contact(chosen.Ref.Id, chosen.Title), folded!, BrainSource.Pick, r.Text);
                return Task.FromResult<PeopleResult>(new([ToRecipient(chosen)], null));
            }
        }

        // Several learned matches are all offered as exact candidates. With no matches the list is
        // empty and only a new address can be given.
        var senders = matches.Select(f => ContactCandidate(f.Subject.Address!, f.Subject.Name, 1, exact: true)).ToList();
        // Ask which person the relation means; a new address is offered when nothing was learned.
        var consumed = Consume(step.N, field, ClarificationKind.PickPerson, SaidAs(r), senders,
            many: false, searchable: matches.Count == 0, newAddress: matches.Count == 0,
            suggested: null, filter: matches.Count == 0 ? r.Norm : null);
        return Task.FromResult(LearnPersonPick(r, consumed, BrainEntryKind.PersonRelation, relation));
    }
}
