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
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// Resolves the steps and memory statements of one <see cref="AssistantReading"/> into
/// concrete arguments, accounts and people. Where the evidence does not support a single
/// answer, the turn stops with one concrete question instead of guessing.
/// </summary>
public sealed partial class TurnResolver
{
    // ---------------- one step -> one action ----------------

    /// <summary>
    /// An event change step's arguments.
    ///
    /// A free slot is computed here, by the resolver, over the busy intervals the device
    /// already holds: the model carries a window and a duration, never a minute.
    /// </summary>
    private async Task<StepArgs> ResolveEventChangeArgsAsync(AssistantStep step, AgentAction action,
        AccountScope scope, CancellationToken ct)
    {
        var newDate = TimeOf(step, "newDate");
        var newStart = TimeOf(step, "newStart");

        AssistantRef? messageRef = Refs(step, "message").FirstOrDefault();
        var message = ContentText(messageRef);
        // The same composed-revision rule as for an event step: the reply given earlier is reused
        // rather than writing a new one.
        if (messageRef?.Content?.Mode == "composed"
            && messageRef.Content.Points is { Count: > 0 } points)
        {
            _t.Composes.Add(new PendingCompose(step.N, "message", points,
                "responseMessage", messageRef.Content.Language,
                messageRef.Content.Tone, messageRef.Content.Length, [], scope.One));
        }

        SlotRequest? slot = null;
        AssistantRef? slotRef = Refs(step, "slot").FirstOrDefault();
        if (slotRef != null)
        {
            var window = TimeResolver.Resolve(slotRef, _clock);
            var from = window.Start ?? Now;
            var until = window.End ?? from.Date.AddDays(7);
            int minutes = step.Literal("durationMinutes") is string raw && int.TryParse(raw, out var parsed)
                ? parsed
                : 60;
            // The positional arguments match the named ones in the event step: within, until,
            // duration, no start-after requirement, workday adjustment, no suggestion yet.
            var request = new SlotRequest(from, until, minutes, false, true, null);
            var busy = await _q.GetBusyIntervalsAsync(scope.One, from, until, ct).ConfigureAwait(false);
            slot = request with { Suggested = TimeResolver.FindFreeSlot(request, busy, Now, _clock.WorkDayStart, _clock.WorkDayEnd) };
        }

        // Arguments are positional and must follow the EventChangeArgs order: the new date and new
        // start take the places of the target date and target start.
        return new StepArgs.EventChangeArgs(
            newDate.Start,
            newStart.Start,
            Int(step.Literal("shiftMinutes")),
            Int(step.Literal("durationMinutes")),
            ContentText(Refs(step, "newTitle").FirstOrDefault()),
            ContentText(Refs(step, "newLocation").FirstOrDefault()),
            step.Literal("showAs"),
            step.Literal("response"),
            message,
            Int(step.Literal("reminderMinutes")),
            step.Literal("series") == "true",
            slot);
    }

    /// <summary>
    /// Null, empty or non-numeric literals become null rather than zero, so "not given" stays
    /// distinct from an explicit 0.
    /// </summary>
    private static int? Int(string? literal) =>
        literal != null && int.TryParse(literal, out var parsed) ? parsed : null;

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
            // The person_contact and person.contact blocks of the other version stand in
            // TurnResolver.Other.cs (left out of the build); they name members absent here.
            await ApplyMemoryAsync(statement, ct);
        }
    }

    /// <summary>
    /// An account nickname: remembered when stated, proposed otherwise, and forgotten for the
    /// named account when the statement is negated.
    /// </summary>
    private async Task ResolveAccountNicknameAsync(AssistantMemoryStatement m, AssistantRef subject,
        string field, bool stated, string? saidAs, CancellationToken ct)
    {
        var concept = ConceptOf(m, subject);
        // A value that does not read as a concept is ignored without any question or message.
        if (!TextMatch.IsConcept(concept)) return;
        var account = await StatementAccountAsync(m, subject, field, stated, ct).ConfigureAwait(false);
        if (account == null) return;
        if (!m.Polarity)
        {
            // A negated statement forgets only this concept's nicknames on the resolved account;
            // the same nickname on other accounts is kept.
            _t.Forget.AddRange(_brain.Find(BrainEntryKind.AccountNickname, concept)
                .Where(e => e.Subject.AccountId == account.Id).Select(e => e.Id));
            _t.MemoryMessages.Add(AgentMessageKind.Forgotten);
            return;
        }
        if (stated)
        {
            Learn(BrainEntryKind.AccountNickname, BrainSubject.Account(account.Id, account.Name), concept,
                BrainSource.Stated, saidAs);
            _t.MemoryMessages.Add(AgentMessageKind.Remembered);
        }
        else _t.Proposals.Add(new BrainProposal(Guid.NewGuid(), BrainEntryKind.AccountNickname,
            BrainSubject.Account(account.Id, account.Name), concept, saidAs ?? ""));
    }

    /// <summary>
    /// The concept a naming statement means. When a description, nickname or purpose reference
    /// quotes the statement's value but not its own key, that key is the vocabulary and it wins.
    /// </summary>
    private string ConceptOf(AssistantMemoryStatement m, AssistantRef subject)
    {
        var folded = TextMatch.Fold(m.Value);
        foreach (var value in new[] { subject, m.Object is null ? null : Ref(m.Object) }.OfType<AssistantRef>())
        {
            var key = TextMatch.Fold(value.Norm);
            // A reference key wins only when the request quotes the statement's value but not the
            // key itself, and the reference was given by description, nickname or purpose.
            if (folded.Length > 0 && key.Length > 0 && folded != key
                && TextMatch.Quoted(value.Text, folded) && !TextMatch.Quoted(value.Text, key)
                && TextMatch.IsConcept(key) && value.By is "description" or "nickname" or "purpose")
                return key;
        }

        // With an empty folded value, the subject's normalized text is used instead.
        return folded.Length > 0 ? folded : TextMatch.Fold(subject.Norm);
    }

    /// <summary>Which account a statement about an account means (its references, then a name or address local part quoted in the request, then a question).</summary>
    private async Task<DomainIndex.AccountEntry?> StatementAccountAsync(AssistantMemoryStatement m,
        AssistantRef subject, string field, bool ask, CancellationToken ct)
    {
        var refs = new List<AssistantRef> { subject };
        if (m.Object is { } spelled && Ref(spelled) is { Kind: "account" } value)
            refs.Add(value);
        // The subject is tried first, then an account object, then every other account reference
        // in the reading. The first one with exactly one high-scoring account decides.
        refs.AddRange(R.Refs.Where(x => x.Kind == "account" && !refs.Contains(x)));
        foreach (var r in refs)
        {
            var hits = AccountCandidates(r).Where(c => c.Score >= 0.9).DistinctBy(c => c.Ref.Key).ToList();
            if (hits.Count == 1) return _index.Account(hits[0].Ref.AccountId);
        }

        // The user typed the account's name or address; the local part names the account just as well.
        var named = _index.Accounts.Where(a =>
            TextMatch.Key(TextMatch.LocalPart(a.Address)).Length >= 4
                && TextMatch.Quoted(_t.Request.Text, TextMatch.LocalPart(a.Address))
            || TextMatch.Key(a.Name).Length >= 4 && TextMatch.Quoted(_t.Request.Text, a.Name)).ToList();
        if (named.Count == 1) return named[0];

        // Only a stated nickname may interrupt the user with an account question; an inferred one
        // gives up instead.
        if (!ask)
            return null;

        return await PickAccountAsync(
            new AssistantStep(0, "SyncMail", null, null, null, false, null, [], 1.0, null, null),
            subject,
            field).ConfigureAwait(false);
    }

    /// <summary>
    /// True for person references given by name, address or description whose text reads as
    /// a concept or a mail address.
    /// </summary>
    private static bool IsNamedPerson(AssistantRef r) =>
        r.Kind is "person"
        or "unknown"
            && r.By is null or "name" or "address" or "description"
            && (TextMatch.IsConcept(r.Norm ?? r.Text) ||
                TextMatch.LooksLikeAddress(r.Norm ?? r.Text));

    /// <summary>
    /// Resolves the person a statement names: one exact match, then a confident exact ranking,
    /// otherwise one question offering the close candidates or a new address - never a guess.
    /// </summary>
    private async Task<(Recipient, bool Exact)> ResolveStatementPersonAsync(string field,
        AssistantRef subject, CancellationToken ct, bool ask = true)
    {
        const double closeBand = 0.25;
        if (subject.Kind == "self")
            return (null, false);

        List<Candidate> candidates = await NameCandidatesAsync(subject, ct).ConfigureAwait(false);
        // A single key among the near-perfect scores is accepted at once, even when several
        // candidates share that key.
        var precise = candidates.Where(c => c.Score >= 0.999).GroupBy(c => c.Ref.Key).ToList();
        if (precise.Count == 1)
            return (ToRecipient(precise[0].First()), true);
        var (decision, top, shortlist) = Ranking.Decide(candidates, 0.8, closeBand);

        if (decision == Decision.Resolved && top.Exact)
            return (ToRecipient(top), true);
        // Without permission to ask, an accepted but inexact top candidate is still returned,
        // marked as not exact.
        if (!ask)
            return decision == Decision.Resolved
                ? (ToRecipient(top), false)
                : (null, false);
        // One PickPerson question offers the close candidates and allows a new address.
        var consumed = Consume(0, field,
            ClarificationKind.PickPerson,
            subject.Text ?? subject.Norm ?? "",
            shortlist,
            false,
            true,
            true,
            shortlist.FirstOrDefault(),
            subject.Norm ?? subject.Text);
        if (consumed.Chosen.FirstOrDefault(c => c.Ref.Kind == ItemKind.Contact) is { } contact)
            return (ToRecipient(contact), true);

        // A typed new address is accepted only if it reads as a mail address; it is trimmed and
        // named after the subject.
        if (consumed.NewAddress is { } address && TextMatch.LooksLikeAddress(address))
            return (new Recipient(address.Trim(), subject.Norm ?? subject.Text), true);

        return (null, false);
    }

    private async Task<List<string>> ExistingContactsAsync(AssistantRef subject, CancellationToken ct) =>
        [.. (await NameCandidatesAsync(subject, ct).ConfigureAwait(false))
            .Where(c => c.Score >= 0.8)
            .Select(c => c.Ref.Id)
            .Distinct(StringComparer.OrdinalIgnoreCase)];

    private async Task ForgetEverythingAboutAsync(string field, AssistantRef subject,
        CancellationToken ct)
    {
        List<string> addresses = await ExistingContactsAsync(subject, ct).ConfigureAwait(false);
        string key = TextMatch.Key(subject.Norm ?? subject.Text);
        // The match covers contact entries by address or by keyed name, picks whose text equals
        // the key, and groups that have one of the addresses as a member.
        var stored = _brain.Entries.Where(e =>
            e.Subject.Type == BrainSubjectType.Contact
                    && addresses.Any(a => string.Equals(a, e.Subject.Address,
                        StringComparison.OrdinalIgnoreCase))
                || e.Subject.Type == BrainSubjectType.Contact && TextMatch.Key(e.Subject.Name) == key
                || e.Kind == BrainEntryKind.Pick && e.Subject.Text == key
                || e.Kind == BrainEntryKind.Group
                    && addresses.Any(a => e.Members.Any(m =>
                        m.EndsWith(":" + a, StringComparison.OrdinalIgnoreCase)))).ToList();
        if (stored.Count == 0)
        {
            // With nothing stored, the user still hears that it was forgotten.
            _t.MemoryMessages.Add(AgentMessageKind.Forgotten);
            return;
        }

        List<Candidate> candidates = [.. stored.Select(e => new Candidate(
            new ItemRef(ItemKind.BrainEntry, null, e.Id),
            $"{e.Kind}: {e.Value}",
            e.Subject.Name ?? e.Subject.Address,
            null,
            1,
            true))];
        // Nothing is removed without one ConfirmForget question; only the entries the user
        // approves are forgotten.
        var approved = Consume(0, field, ClarificationKind.ConfirmForget,
            subject.Text ?? subject.Norm ?? "",
            candidates, true, false, false, null, null);
        foreach (string id in approved.Refs.Where(r => r.Kind == ItemKind.BrainEntry)
            .Select(r => r.Id).ToList())
        {
            var entry = stored.First(e => e.Id == id);
            if (entry.Kind == BrainEntryKind.Group)
            {
                // A group loses only the forgotten person. It is forgotten and learned again with
                // the remaining members, or dropped when none remain.
                var kept = entry.Members.Where(m => !addresses.Any(a =>
                    m.EndsWith(":" + a, StringComparison.OrdinalIgnoreCase))).ToList();
                _t.Forget.Add(id);
                if (kept.Count > 0)
                    Learn(BrainEntryKind.Group, entry.Subject, string.Join(';', kept),
                        entry.Source);
            }
            else _t.Forget.Add(id);
        }
        _t.MemoryMessages.Add(AgentMessageKind.Forgotten);
    }
}
