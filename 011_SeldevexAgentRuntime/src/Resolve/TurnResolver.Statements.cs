using System.Linq;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
    private async Task ResolveGroupStatementAsync(AssistantMemoryStatement m, AssistantRef subject, string field, bool stated, string? saidAs, CancellationToken ct)
    {
        string concept = TextMatch.Fold(m.Value);
        AssistantRef? objectRef = m.Object is { } o ? Ref(o) : null;
        if (!TextMatch.IsConcept(concept) && objectRef?.Kind == "group")
            concept = TextMatch.Fold(objectRef.Norm ?? objectRef.Text);
        // When the model names the group as subject and the people as object, the roles are
        // swapped so the concept comes from the group name and the people are expanded from the
        // other side.
        if (!TextMatch.IsConcept(concept) && subject.Kind == "group" && objectRef is not null && TextMatch.IsConcept(TextMatch.Fold(subject.Norm)))
        {
            concept = TextMatch.Fold(subject.Norm);
            (subject, objectRef) = (objectRef, subject);
        }

        if (!TextMatch.IsConcept(concept))
            return;

        var members = new List<Recipient>();
        bool allExact = true;
        int index = 0;
        var subjectPeople = Expand(subject).Where(r => r.Kind is "person" or "unknown").ToList();
        // A named person given as object also becomes a member, unless the subject expansion
        // already produced that same reference.
        if (objectRef?.Kind == "person" && IsNamedPerson(objectRef) && !subjectPeople.Contains(objectRef))
            subjectPeople.Add(objectRef);

        foreach (var candidate in subjectPeople)
        {
            // Each candidate gets its own field path such as "field.0", "field.1", so
            // clarifications for different people stay separate.
            var (person, exact) = await ResolveStatementPersonAsync($"{field}.{index++}", candidate, ct, stated).ConfigureAwait(false);
            if (person is null)
                continue;
            members.Add(person);
            // A single inexact match is enough to turn the whole statement into a proposal instead
            // of a stated memory.
            allExact &= exact;
        }

        if (members.Count is 0)
            return;

        var keys = members.Select(p => ItemRef.Contact(p.Address).Key).ToList();

        // Each member's name is also learned as a pick for that contact, so the same name resolves
        // to the same address later.
        foreach (var person in members)
            Learn(BrainEntryKind.Pick, BrainSubject.Words(TextMatch.Key(person.Name ?? ""), ItemKind.Contact), ItemRef.Contact(person.Address).Key,
                BrainSource.Pick);

        var existing = _brain.Find(BrainEntryKind.Group).FirstOrDefault(g => TextMatch.Same(g.Subject.Text!, concept));
        // A group already learned earlier in this turn is merged with the new members rather than
        // duplicated; its pending entry is removed and rebuilt.
        int fresh = _t.Learned.FindIndex(l => l.Kind == BrainEntryKind.Group && TextMatch.Same(l.Subject.Text!, concept));
        if (fresh >= 0 && m.Polarity)
        {
            var old = _t.Learned[fresh];
            keys = old.Value.Split(';', StringSplitOptions.RemoveEmptyEntries).Concat(keys).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            _t.Learned.RemoveAt(fresh);
        }

        if (!m.Polarity)
        {
            if (existing is null)
                return;
            // Forgetting removes only the named members; the old entry is always dropped and
            // re-learned with the rest, and if nobody remains the group is simply forgotten.
            var remaining = existing.Members.Where(k => !keys.Contains(k, StringComparer.OrdinalIgnoreCase)).ToList();
            _t.Forget.Add(existing.Id);
            if (remaining.Count > 0)
                Learn(BrainEntryKind.Group, BrainSubject.Concept(concept), string.Join(';', remaining), existing.Source, saidAs);
            _t.MemoryMessages.Add(AgentMessageKind.Forgotten);
            return;
        }

        // Replacement applies when the group itself was the subject, the statement set members
        // explicitly, several people were named, or the group was built this turn; otherwise one
        // person is appended to the stored members.
        bool replace = subject.Kind == "group" || subject.By == "set" || members.Count > 1 || fresh >= 0;
        var final = replace ? keys : (existing?.Members ?? []).Concat(keys).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (!replace && existing is not null)
            _t.Forget.Add(existing.Id);

        if (stated && allExact)
        {
            Learn(BrainEntryKind.Group, BrainSubject.Concept(concept), string.Join(';', final), BrainSource.Stated, saidAs, true);
            _t.MemoryMessages.Add(AgentMessageKind.Remembered);
        }
        else
        {
            _t.Proposals.Add(new BrainProposal(Guid.NewGuid(), BrainEntryKind.Group, BrainSubject.Concept(concept), string.Join(';', final), saidAs ?? ""));
        }
    }

    /// <summary>
    /// Maps a "kind=..." default statement onto an account or container and records it as
    /// "use=key", so one default per kind is kept, e.g. "calendar=" plus the container key.
    /// </summary>
    private async Task ResolveDefaultStatementAsync(AssistantMemoryStatement m, AssistantRef subject, string field, bool stated, string? saidAs, CancellationToken ct)
    {
        string folded = TextMatch.Fold(m.Value);
        // Only the text before "=" selects the kind; for example "events=work" gives "calendar".
        string? use = folded.Split('=')[0].Trim() switch { "mail" or "mails" or "email" or "draft" or "drafts" => "mail", "task" or "tasks" => "task",
            "event" or "events" or "calendar" => "calendar", "list" or "tasklist" => "taskList", _ => null };
        AssistantRef? objectRef = m.Object is { } o ? Ref(o) : null;
        AssistantRef? target = subject.Kind is "account" or "container" ? subject : objectRef?.Kind is "account" or "container" ? objectRef : null;
        if (target is null)
            return;
        // A container without a kind word takes its kind from its type; an account without one may
        // instead be a nickname statement.
        use ??= target.Kind == "container" ? KindOfType(target.Props?.Type) switch { ItemKind.Calendar => "calendar", ItemKind.TaskList => "taskList", _ => null } : null;
        if (use is null)
        {
            if (target.Kind == "account" && TextMatch.IsConcept(folded))
                await ResolveAccountNicknameAsync(m, target, field, stated, saidAs, ct).ConfigureAwait(false);
            return;
        }

        ItemRef? value = null;
        if (target.Kind == "account")
        {
            var account = await StatementAccountAsync(m, target, field, stated, ct).ConfigureAwait(false);
            if (account is null)
                return;
            // For an account, calendar and task-list defaults use that account's primary container
            // when it has one, and fall back to the account itself.
            if (use == "calendar" && _index.Primary(ItemKind.Calendar, account.Id) is { } calendar) value = calendar.Ref;
            else if (use == "taskList" && _index.Primary(ItemKind.TaskList, account.Id) is { } tasks) value = tasks.Ref;
            else value = ItemRef.Account(account.Id);
        }
        else
        {
            var wanted = use == "calendar" ? ItemKind.Calendar : use == "taskList" ? ItemKind.TaskList : KindOfType(target.Props?.Type) ?? ItemKind.Calendar;
            if (wanted == ItemKind.Calendar) use = "calendar";
            if (wanted == ItemKind.TaskList) use = "taskList";
            // A candidate is taken outright only when ranking decides so with the 0.9 and 0.2
            // thresholds; otherwise a stated request asks the user to pick.
            var (decision, best, others) = Ranking.Decide(ContainerCandidates(target, wanted).ToList(), 0.9, 0.2);
            if (decision == Decision.Resolved)
                value = best!.Ref;
            else if (stated)
            {
                // With no close alternatives, every container of the wanted kind is offered as a
                // choice.
                var choices = others.Count > 0 ? others : _index.ContainersOf(wanted, null).Select(c => ContainerToCandidate(c, 0, false)).ToList();
                if (choices.Count is 0)
                    return;
                value = Consume(0, field, ClarificationKind.PickContainer, target.Text ?? target.Norm ?? "", choices, false, true, false, null, target.Norm ?? target.Text).Refs.FirstOrDefault();
            }
        }

        if (value is null)
            return;
        string entryValue = use + "=" + value.Key;
        if (!m.Polarity)
        {
            _t.Forget.AddRange(_brain.Find(BrainEntryKind.Default, entryValue).Select(e => e.Id));
            _t.MemoryMessages.Add(AgentMessageKind.Forgotten);
            return;
        }
        if (stated)
        {
            // A stated default replaces any other default of the same kind, so at most one "use="
            // entry remains per kind.
            _t.Forget.AddRange(_brain.Find(BrainEntryKind.Default).Where(e => e.Value.StartsWith(use + "=", StringComparison.Ordinal) && e.Value != entryValue).Select(e => e.Id));
            Learn(BrainEntryKind.Default, BrainSubject.Self(), entryValue, BrainSource.Stated, saidAs);
            _t.MemoryMessages.Add(AgentMessageKind.Remembered);
        }
        else
        {
            _t.Proposals.Add(new BrainProposal(Guid.NewGuid(), BrainEntryKind.Default, BrainSubject.Self(), entryValue, saidAs ?? ""));
        }
    }

    private async Task ResolvePreferenceStatementAsync(AssistantMemoryStatement m, AssistantRef subject, string field, bool stated, string? saidAs, CancellationToken ct)
    {
        string raw = m.Value?.Trim() ?? "";
        int separator = raw.IndexOf('=');
        // A value with no "=", or one starting with "=", has no key and is ignored.
        if (separator <= 0) return;
        string key = raw[..separator].Trim().ToLowerInvariant();
        string value = raw[(separator + 1)..].Trim();
        bool valid = key switch
        {
            "language" => value.Length is >= 2 and <= 12 && value.All(c => char.IsLetter(c) || c == '-'),
            "tone" => AssistantHints.Tones.Contains(value, StringComparer.OrdinalIgnoreCase),
            "length" => AssistantHints.Lengths.Contains(value, StringComparer.OrdinalIgnoreCase),
            "signoff" => AssistantHints.Signoffs.Contains(value, StringComparer.OrdinalIgnoreCase),
            _ => false
        };
        if (!valid) return;
        // Sign-off text keeps its case because it is written out as given; the other values are
        // lowercased so lookups match.
        string normalized = key == "language" ? "language=" + value.ToLowerInvariant() : key + "=" + (key == "signoff" ? value : value.ToLowerInvariant());
        BrainSubject? subjectKey = null;
        if (subject.Kind == "self" || subject.By == "self")
            subjectKey = BrainSubject.Self();
        else if (subject.Kind == "account")
        {
            // The step passed here only serves the account lookup; its values are not used to run
            // anything.
            var account = await PickAccountAsync(new AssistantStep(0, "SyncMail", null, null, null, false, null, [], 1, null, null), subject, field).ConfigureAwait(false);
            if (account is not null) subjectKey = BrainSubject.Account(account.Id, account.Name);
        }
        else
        {
            var (person, exact) = await ResolveStatementPersonAsync(field, subject, ct, true).ConfigureAwait(false);
            // Preferences for a contact are kept only when the person resolved exactly.
            if (person is null || !exact) return;
            subjectKey = BrainSubject.Contact(person.Address, person.Name);
        }
        if (subjectKey is null) return;
        if (!m.Polarity)
        {
            _t.Forget.AddRange(_brain.Find(BrainEntryKind.Preference, normalized).Where(e => e.Subject.Key == subjectKey.Key).Select(e => e.Id));
            _t.MemoryMessages.Add(AgentMessageKind.Forgotten);
        }
        else if (stated)
        {
            // A stated preference replaces earlier values for the same key and subject, e.g.
            // "tone=formal" displaces "tone=casual".
            _t.Forget.AddRange(_brain.PreferencesFor(subjectKey.Key).Where(e => e.Value.StartsWith(key + "=", StringComparison.Ordinal) && e.Value != normalized).Select(e => e.Id));
            Learn(BrainEntryKind.Preference, subjectKey, normalized, BrainSource.Stated, saidAs);
            _t.MemoryMessages.Add(AgentMessageKind.Remembered);
        }
    }

    private async Task TryGroupEditAsync(AssistantStep step, bool add, CancellationToken ct)
    {
        var listRef = Refs(step, "list").FirstOrDefault(); if (listRef is null) return;
        var group = _brain.Find(BrainEntryKind.Group).FirstOrDefault(g => ConceptMatches(g.Subject.Text!, listRef)); if (group is null) return;
        // When a contact list with the same name exists, the edit belongs to that list, not to the
        // remembered group.
        if (_index.ContainersOf(ItemKind.ContactList, null).Any(c => TextMatch.Same(c.Name, listRef.Norm) || TextMatch.Same(c.Name, listRef.Text))) return;
        var members = new List<string>(); int i = 0;
        foreach (var candidate in Refs(step, "person").SelectMany(Expand))
        {
            var person = (await ResolveStatementPersonAsync($"group[{i++}]", candidate, ct, true).ConfigureAwait(false)).Item1; if (person is not null) members.Add(ItemRef.Contact(person.Address).Key);
        }
        if (members.Count is 0) return;
        var final = add ? group.Members.Concat(members).Distinct(StringComparer.OrdinalIgnoreCase).ToList() : group.Members.Where(k => !members.Contains(k, StringComparer.OrdinalIgnoreCase)).ToList();
        _t.Forget.Add(group.Id);
        if (final.Count > 0) Learn(BrainEntryKind.Group, group.Subject, string.Join(';', final), BrainSource.Stated, step.Gloss ?? listRef.Text);
        // The exception always ends the turn with a remembered or forgotten message, even when no
        // new members were resolved.
        throw new TurnMessageException(add ? AgentMessageKind.Remembered : AgentMessageKind.Forgotten, step.Gloss);
    }

    private async Task<PeopleResult> ResolvePeopleAsync(AssistantStep step, string argName, PersonUse use, CancellationToken ct, IEnumerable<AssistantRef>? refs = null, Guid? accountId = null)
    {
        var people = new List<Recipient>(); var words = new List<string>(); int i = 0;
        foreach (var candidate in refs ?? Refs(step, argName))
            foreach (var expanded in Expand(candidate))
            {
                var field = $"{argName}[{i++}]";
                var result = await ResolvePersonAsync(step, expanded, field, use, ct, accountId).ConfigureAwait(false);
                // Duplicate addresses are dropped case-insensitively, so a person reached through
                // two references is added once.
                people.AddRange(result.People.Where(p => !people.Any(x => string.Equals(x.Address, p.Address, StringComparison.OrdinalIgnoreCase))));
                if (result.Words is not null) words.Add(result.Words);
            }
        // Argument names outside the known recipient roles are recorded as "to".
        string sink = argName is "to" or "cc" or "bcc" or "attendees" or "recipient" or "attendee" or "person" or "sender" ? argName : "to";
        AddPeople(sink, people);
        return new PeopleResult(people, words.Count == 0 ? null : string.Join(" ", words));
    }
}
