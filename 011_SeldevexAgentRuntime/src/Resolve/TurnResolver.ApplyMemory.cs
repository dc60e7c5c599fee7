using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// Container matching, learned-concept matching and the memory statements of a reading.
/// </summary>
public sealed partial class TurnResolver
{
    /// <summary>
    /// The containers a ref may name, scored: a well-known instance or a learned synonym 1 (exact),
    /// the same name 1 (exact), a remembered pick for the words 0.95 (exact), the same words in
    /// another order 0.95, a partial or prefix match of the words 0.75, a name holding the words 0.7.
    /// Without a kind, the ref's own container type narrows the search.
    /// </summary>
    private IEnumerable<Candidate> ContainerCandidates(AssistantRef r, ItemKind? kind = null, IReadOnlyList<Guid>? scope = null)
    {
        var wanted = kind ?? KindOfType(r.Props?.Type);
        var containers = _index.Containers
            .Where(c => (wanted is null || c.Kind == wanted)
                        && (scope is null || scope.Count == 0 || scope.Contains(c.AccountId)))
            .ToList();
        var candidates = new List<Candidate>();

        if (r.Props?.WellKnown is { } wellKnown)
            foreach (var c in WellKnownContainers(wellKnown, scope).Where(c => wanted is null || c.Kind == wanted))
                candidates.Add(ContainerToCandidate(c, 1, true));

        foreach (var e in _brain.Find(BrainEntryKind.ContainerSynonym))
        {
            if (!ConceptMatches(e.Value, r) && !e.SaidAs.Any(s => TextMatch.Same(s, r.Text ?? ""))) continue;
            if (e.Subject.ToItemRef() is { } synonym && containers.FirstOrDefault(c => c.Ref.Key == synonym.Key) is { } learned)
                candidates.Add(ContainerToCandidate(learned, 1, true));
        }

        if (TextMatch.Key(r.Norm ?? r.Text ?? "") is { Length: > 0 } key
            && _brain.FindPick(key, wanted) is { } pick
            && ItemRef.Parse(pick.Value) is { } picked
            && containers.FirstOrDefault(c => c.Ref.Key == picked.Key) is { } remembered)
            candidates.Add(ContainerToCandidate(remembered, 0.95, true));

        foreach (var name in NamesOf(r))
        {
            var words = TextMatch.Words(name);
            foreach (var c in containers)
            {
                if (TextMatch.Same(c.Name, name) || (c.Path is not null && TextMatch.Same(c.Path, name)))
                    candidates.Add(ContainerToCandidate(c, 1, true));
                else if (TextMatch.NameScore(words, TextMatch.Words(c.Name)) is var score && score > 0)
                    candidates.Add(ContainerToCandidate(c, score >= 1 ? 0.95 : 0.75, false));
                else if (TextMatch.Contains(c.Name, name))
                    candidates.Add(ContainerToCandidate(c, 0.7, false));
            }
        }

        return candidates;
    }

    /// <summary>
    /// Whether a learned concept (stored folded) is what the ref names: its topic, normalized form
    /// or text folds to the same words.
    /// </summary>
    private static bool ConceptMatches(string? concept, AssistantRef r)
        => !string.IsNullOrEmpty(concept) && NamesOf(r).Any(name => TextMatch.Same(concept, name));

    /// <summary>A learned account nickname names the ref when its concept or one of its phrasings does.</summary>
    private static bool NicknameMatches(BrainEntry nickname, AssistantRef r)
        => ConceptMatches(nickname.Value, r) || nickname.SaidAs.Any(s => TextMatch.Same(s, r.Text ?? ""));

    /// <summary>
    /// One memory statement: each predicate goes to its own resolution, stated facts are learned,
    /// others proposed, and a negated one forgets. A negated statement about a person with nothing
    /// else in it forgets everything about that person.
    /// </summary>
    private async Task ApplyMemoryAsync(AssistantMemoryStatement m, CancellationToken ct)
    {
        if (Ref(m.Subject) is not { } subject)
            return;
        var field = $"memory[{R.Memory.IndexOf(m)}]";
        var saidAs = m.SaidAs ?? _t.Request.Text;
        var stated = m.Basis == "stated";

        if (!m.Polarity && m.Value is null && m.Object is null && subject.Kind is "person" or "unknown")
        {
            await ForgetEverythingAboutAsync(field, subject, ct).ConfigureAwait(false);
            return;
        }

        switch (m.Predicate)
        {
            case "group":
                await ResolveGroupStatementAsync(m, subject, field, stated, saidAs, ct).ConfigureAwait(false);
                return;
            case "default":
                await ResolveDefaultStatementAsync(m, subject, field, stated, saidAs, ct).ConfigureAwait(false);
                return;
            case "preference":
                await ResolvePreferenceStatementAsync(m, subject, field, stated, saidAs, ct).ConfigureAwait(false);
                return;
            case "nickname" when subject.Kind is "account" or "self":
                await ResolveAccountNicknameAsync(m, subject, field, stated, saidAs, ct).ConfigureAwait(false);
                return;
        }

        var concept = ConceptOf(m, subject);
        if (!TextMatch.IsConcept(concept))
            return;

        switch (m.Predicate)
        {
            case "nickname":
            case "relationship":
            {
                var (person, exact) = await ResolveStatementPersonAsync(field, subject, ct, stated).ConfigureAwait(false);
                if (person is null)
                    return;
                var kind = m.Predicate == "nickname" ? BrainEntryKind.PersonAlias : BrainEntryKind.PersonRelation;
                Memorize(kind, BrainSubject.Contact(person.Address, person.Name), concept, m, stated && exact, saidAs);
                return;
            }
            case "synonym":
            {
                var (decision, best, _) = Ranking.Decide(ContainerCandidates(subject with { Kind = "container" }).ToList(), 0.9, 0.2);
                if (decision != Decision.Resolved || Find(best!.Ref) is not { } container)
                    return;
                Memorize(BrainEntryKind.ContainerSynonym, BrainSubject.Container(container.Kind, container.AccountId, container.Id, container.Name), concept, m, stated, saidAs);
                return;
            }
            case "label":
            {
                var step = new AssistantStep(0, "SearchMail", null, null, null, false, null, [], 1, null, null);
                if (subject.Kind == "org")
                {
                    var org = await ResolveOrgFilterAsync(step, subject, field, ct).ConfigureAwait(false);
                    foreach (var sender in org.Addresses.Concat(org.Domains))
                        Memorize(BrainEntryKind.SenderLabel, BrainSubject.Org(sender, null!), concept, m, stated, saidAs);
                    return;
                }
                var (person, exact) = await ResolveStatementPersonAsync(field, subject, ct, stated).ConfigureAwait(false);
                if (person is not null)
                    Memorize(BrainEntryKind.SenderLabel, BrainSubject.Contact(person.Address, person.Name), concept, m, stated && exact, saidAs);
                return;
            }
        }
    }

    /// <summary>
    /// A negated statement forgets the entry for this subject; a stated one is learned; anything
    /// else becomes a proposal.
    /// </summary>
    private void Memorize(BrainEntryKind kind, BrainSubject subject, string value, AssistantMemoryStatement m, bool stated, string? saidAs)
    {
        if (!m.Polarity)
        {
            _t.Forget.AddRange(_brain.Find(kind, value).Where(e => e.Subject.Key == subject.Key).Select(e => e.Id));
            _t.MemoryMessages.Add(AgentMessageKind.Forgotten);
        }
        else if (stated)
        {
            Learn(kind, subject, value, BrainSource.Stated, saidAs);
            _t.MemoryMessages.Add(AgentMessageKind.Remembered);
        }
        else
            _t.Proposals.Add(new BrainProposal(Guid.NewGuid(), kind, subject, value, saidAs ?? ""));
    }
}
