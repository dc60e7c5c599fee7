using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Clarify;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Session;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// Resolves the assistant's reading into one turn's ordered execution graph:
/// every person to a Contact, every item to a tool-shaped ref, every named
/// thing to its id, every referent to the step that produced it.
/// </summary>
public sealed partial class TurnResolver
{
    private SenderKind SenderKindOf(string itemType)
    {
        if (itemType == null) return SenderKind.Any;
        var key = TextMatch.Fold(itemType);
        // Learned filter words are checked before the built-in words; each value's last
        // "="-separated part must parse as a SenderKind (any case), and entries that fail are
        // skipped.
        foreach (var e in _brain.Find(BrainEntryKind.FilterWord).Where(e => TextMatch.Same(e.Subject.Text, itemType)))
            if (Enum.TryParse<SenderKind>(e.Value.Split('=').Last(), true, out var kind)) return kind;
        return key switch
        {
            "newsletter" or "promotions" or "newsletters" or "promotion" => SenderKind.Newsletter,
            "automated" or "notification" or "notifications" or "service" => SenderKind.Service,
            "personal" or "person" or "people" => SenderKind.Person,
            _ => SenderKind.Any,
        };
    }
    private SenderKind FilterWordKind(AssistantRef item)
    {
        foreach (var e in _brain.Find(BrainEntryKind.FilterWord))
        {
            var name = e.Subject.Text ?? "";
            // The quoted-substring match applies only to filter words whose key is at least four
            // characters long, so short words do not match inside longer text.
            if ((TextMatch.Same(name, item.Text) || TextMatch.Same(name, item.Norm)
                || (TextMatch.Key(name).Length >= 4 && TextMatch.Quoted(item.Text, name)))
                    && Enum.TryParse<SenderKind>(e.Value.Split('=').Last(), true, out var k)) return k;
        }
        return SenderKind.Any;
    }
    private async Task<(StepTarget Target, int? Matched)> ResolveEventTargetAsync(AssistantStep step, AgentAction action, AssistantRef? item, AccountScope scope, CancellationToken ct)
    {
        var calendars = await ResolveContainersAsync(step, action, "calendar", scope, ct: ct);
        var owner = await ResolvePeopleAsync(step, "attendee", PersonUse.Filter, ct);
        var (from, to) = Period(step, "when", item);
        var rel = item?.Time?.RelTo;
        var relRef = rel != null ? Ref(rel) : null;
        // A bare item with no well-known name and no time is treated as the topic, its normalized
        // text taking precedence over the raw text.
        var topic = item?.Props?.Topic ?? (item?.Kind == "item" && item.Props?.WellKnown == null && item.Time == null ? item.Norm ?? item.Text : null);
        // When the topic is the same text as the attendee words, it is dropped so the same words
        // do not filter twice.
        if (topic != null && owner.Words != null && TextMatch.Same(topic, owner.Words)) topic = null;
        var limit = LimitOf(step.Scope);
        var all = step.Scope == "all";
        var query = new EventQuery(
            calendars.Select(c => c.Id).ToList(),
            topic,
            owner.People.Select(a => a.Address).ToList(),
            owner.Words,
            from, to,
            limit, all);
        // The account comes from the scope, or from the calendars when all of them belong to one
        // account; otherwise it is null.
        var accountId = scope.One ?? (calendars.Count > 0 && calendars.Select(c => c.AccountId).Distinct().Count() == 1 ? (Guid?)calendars[0].AccountId : null);
        // Finds, "all" scopes and limits above one keep a query target and defer the lookup, so
        // Matched stays null.
        if (ActionCatalog.IsFind(action) || all || limit > 1)
            return (new StepTarget.Events(accountId, query), null);
        // Ten matches at most are fetched as clarification candidates.
        var found = await _q.FindEventsAsync(accountId, query, 10, ct);
        // No match still yields a query target, limited to one, and reports zero matched instead
        // of failing the step.
        if (found.Count == 0) return (new StepTarget.Events(accountId, query with { Limit = 1 }), 0);
        // With no period given, only events that have not ended are kept, earliest start first; if
        // none remain, all matches stay so a past event can still be chosen.
        if (from is null && to is null && found.Count > 1)
        {
            var future = found.Where(m => m.End > Now).OrderBy(m => m.Start).ToList();
            if (future.Count > 0) found = future;
        }
        if (found.Count == 1)
            return (new StepTarget.EventItems([new ItemRef(ItemKind.Event, found[0].AccountId, found[0].Id.ToString())]), 1);
        var candidates = found.Select(m => new Candidate(new ItemRef(ItemKind.Event, m.AccountId, m.Id.ToString()), m.Title, m.AllDay ? m.Start.ToString("yyyy-MM-dd") : m.Start.ToString("yyyy-MM-dd HH:mm"), _index.AccountName(m.AccountId), 0.5, false)).ToList();
        // With no period, the first candidate is passed as the preselected pick, which after the
        // future filter is the soonest upcoming event; with a period, the user must choose.
        var refs = Consume(step.N, "event", ClarificationKind.ChooseItem, item?.Text ?? step.Gloss ?? "event", candidates, suggested: from is null && to is null ? candidates[0] : null).Refs.Where(r => r.Kind == ItemKind.Event).ToList();
        // Consume may return refs of other kinds; when none are events, the step reports nothing
        // matched.
        if (refs.Count == 0) throw new TurnMessageException(AgentMessageKind.NothingMatched, step.Gloss);
        return (new StepTarget.EventItems(refs), refs.Count);
    }
    private async Task<(StepTarget Target, int? Matched)> ResolveTaskTargetAsync(AssistantStep step, AgentAction action, AssistantRef? item, AccountScope scope, CancellationToken ct)
    {
        var lists = await ResolveContainersAsync(step, action, "list", scope, ct: ct);
        var (from, to) = Period(step, "due", item);
        var state = (item?.Props?.State ?? []).Select(TextMatch.Fold).ToList();
        // Unlike events, a task item with a well-known name still counts as topic text.
        var text = item?.Props?.Topic ?? (item?.Kind == "item" && item.Time is null ? item.Norm ?? item.Text : null);
        var limit = LimitOf(step.Scope);
        var all = step.Scope == "all";
        var query = new TaskQuery(
            lists.Select(l => l.Id).ToList(), text, from, to,
            step.Literal("overdue") == "true" || state.Contains("overdue"),
            step.Literal("important") == "true" || state.Contains("important"),
            step.Literal("myDay") == "true",
            step.Literal("completed") == "true" || state.Any(s => s.StartsWith("complet") || s == "done"),
            limit, all);
        var accountId = scope.One ?? (lists.Count > 0 && lists.Select(c => c.AccountId).Distinct().Count() == 1 ? (Guid?)lists[0].AccountId : null);
        if (ActionCatalog.IsFind(action) || all || limit > 1)
            return (new StepTarget.Tasks(accountId, query), null);
        var found = await _q.FindTasksAsync(accountId, query, 10, ct);
        if (found.Count == 0) return (new StepTarget.Tasks(accountId, query with { Limit = 1 }), 0);
        if (found.Count == 1)
            return (new StepTarget.TaskItems([new ItemRef(ItemKind.Task, found[0].AccountId, found[0].Id.ToString())]), 1);
        var candidates = found.Select(m => new Candidate(new ItemRef(ItemKind.Task, m.AccountId, m.Id.ToString()), m.Title, m.Due?.ToString("yyyy-MM-dd"), _index.AccountName(m.AccountId), 0.5, false)).ToList();
        var refs = Consume(step.N, "task", ClarificationKind.ChooseItem, item?.Text ?? step.Gloss ?? "task", candidates).Refs.Where(r => r.Kind == ItemKind.Task).ToList();
        if (refs.Count == 0) throw new TurnMessageException(AgentMessageKind.NothingMatched, step.Gloss);
        return (new StepTarget.TaskItems(refs), refs.Count);
    }
    private async Task<(StepTarget Target, int? Matched)> ResolveContactTargetAsync(AssistantStep step, AgentAction action, AssistantRef? item, AccountScope scope, CancellationToken ct)
    {
        // A named or attached person is the contact; everything else is a filter.
        var people = await ResolvePeopleAsync(step, "person", action == AgentAction.FindContacts ? PersonUse.Filter : PersonUse.Loose, ct);
        if (people.People.Count > 0 && !ActionCatalog.IsFind(action))
            return (new StepTarget.ContactItems(people.People.Select(p => ItemRef.Contact(p.Address)).ToList()), people.People.Count);
        // Contact groups are looked up across all accounts, while categories keep the step's
        // scope.
        var groups = await ResolveContainersAsync(step, action, "list", AccountScope.All, true, ct);
        var categories = await ResolveContainersAsync(step, action, "category", scope, true, ct);
        var query = new ContactQuery(
            people.Words ?? item?.Props?.Topic ?? item?.Norm,
            people.People.Select(p => p.Address).ToList(),
            groups.FirstOrDefault()?.Id, categories.FirstOrDefault()?.Id,
            step.Literal("favorites") == "true", LimitOf(step.Scope));
        return (new StepTarget.Contacts(query), null);
    }
    /// <summary>
    /// Returns null when the literal is absent; any value other than "true", in any case, is false.
    /// </summary>
    private static bool? Bool(string? literal) => literal is null ? null : literal.Equals("true", StringComparison.OrdinalIgnoreCase);
    private async Task<StepArgs> ResolveDraftArgsAsync(AssistantStep step, AgentAction action, AccountScope scope, CancellationToken ct)
    {
        var accountId = scope.One;
        // Only new drafts fall back to a default mail account; reply drafts keep a null account
        // when the scope names none.
        if (accountId is null && action == AgentAction.CreateDraft)
            accountId = DefaultAccount(step, "mail", step.Gloss ?? "draft")?.Id;
        var to = await ResolvePeopleAsync(step, "to", PersonUse.Recipient, ct, accountId: accountId);
        var cc = await ResolvePeopleAsync(step, "cc", PersonUse.Recipient, ct, accountId: accountId);
        var bcc = await ResolvePeopleAsync(step, "bcc", PersonUse.Recipient, ct, accountId: accountId);
        if (to.People.Count == 0 && action == AgentAction.CreateDraft && step.N == 1)
        {
            // A draft with no recipient picks up person or group refs the reading left unattached:
            // role "to" or none, not used by any step argument, and not a member of another ref.
            // Only the first step does this, so stranded people are claimed at most once per turn.
            var stranded = R.Refs
                .Where(r => r.Kind is "person" or "group" && r.Role is "to" or null
                    && !R.Steps.Any(s => s.Args.Any(a => a.Ref == r.Id || (a.Refs?.Contains(r.Id) ?? false)))
                    && !R.Refs.Any(x => x.Members?.Contains(r.Id) ?? false))
                .ToList();
            if (stranded.Count > 0) to = await ResolvePeopleAsync(step, "to", PersonUse.Recipient, ct, stranded, accountId);
        }
        var subject = Refs(step, "subject").FirstOrDefault();
        var body = Refs(step, "body").FirstOrDefault();
        ReplyKind? kind = action == AgentAction.CreateReplyDraft
            ? (Enum.TryParse<ReplyKind>(step.Literal("kind"), true, out var rk) ? rk : ReplyKind.Reply)
            : null;
        DraftBody? composed = null;
        if (body is not null)
        {
            // A composed body with points is stored as joined points now and queued for
            // composition with its language, tone, length and recipients.
            if (body.Content?.Mode == "composed" && body.Content.Points is { Count: > 0 } points)
            {
                composed = new DraftBody(string.Join("\n", points), BodyKind.Points, body.Content.Language);
                _t.Composes.Add(new PendingCompose(step.N, "body", points, "body", body.Content.Language, body.Content.Tone, body.Content.Length, to.People, accountId));
            }
            else if (ContentText(body) is { } words)
                composed = new DraftBody(words, BodyKind.Dictated, body.Content?.Language);
        }
        return new StepArgs.DraftArgs(
            accountId,
            to.People, cc.People, bcc.People,
            ContentText(subject),
            composed,
            kind,
            body?.Content?.Language ?? R.Lang,
            body?.Content?.Tone, false);
    }
}
