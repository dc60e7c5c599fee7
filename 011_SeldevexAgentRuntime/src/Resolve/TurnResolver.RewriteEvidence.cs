using System.Linq.Expressions;
using Seldevex.Agent.Runtime.Brain;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Agent.Runtime.Session;
using ApiAssistantActionInfo = Seldevex.Mail.Api.Contracts.Assistant.AssistantActionInfo;
using ApiAssistantArg = Seldevex.Mail.Api.Contracts.Assistant.AssistantArg;
using ApiAssistantContent = Seldevex.Mail.Api.Contracts.Assistant.AssistantContent;
using ApiAssistantReading = Seldevex.Mail.Api.Contracts.Assistant.AssistantReading;
using ApiAssistantRef = Seldevex.Mail.Api.Contracts.Assistant.AssistantRef;
using ApiAssistantRefAlternative = Seldevex.Mail.Api.Contracts.Assistant.AssistantRefAlternative;
using ApiAssistantRefProps = Seldevex.Mail.Api.Contracts.Assistant.AssistantRefProps;
using ApiAssistantRule = Seldevex.Mail.Api.Contracts.Assistant.AssistantRule;
using ApiAssistantSelectionKind = Seldevex.Mail.Api.Contracts.Assistant.AssistantSelectionKind;
using ApiAssistantStep = Seldevex.Mail.Api.Contracts.Assistant.AssistantStep;
using ApiAssistantStepLink = Seldevex.Mail.Api.Contracts.Assistant.AssistantStepLink;

namespace Seldevex.Agent.Runtime.Resolve;

public sealed partial class TurnResolver
{
    /// <summary>
    /// The same step with another action. The thing, the container, the new name and the person the earlier
    /// action named are carried across to the places the new action takes; null when the new action cannot
    /// take what was said.
    /// </summary>
    private ApiAssistantStep? Rewrite(ApiAssistantStep step, AgentAction from, AgentAction to)
    {
        var info = ActionCatalog.Info(to);
        var fromInfo = ActionCatalog.Info(from);
        // Time arguments of the old action are dropped so the new action cannot misread them:
        // start and end of an event update, due of a task update, and date or time always. Values
        // the new action needs are carried across below as new roles.
        var args = step.Args.Where(a => !((from == AgentAction.UpdateEvent && a.Name is "start" or "end") || (from == AgentAction.UpdateTask && a.Name == "due") || a.Name == "date" || a.Name == "time")).ToList();
        var thing = Thing(step);

        // The destination the earlier action named, whichever role it filled.
        var container = Refs(step, "destination").FirstOrDefault()
            ?? Refs(step, "toList").FirstOrDefault()
            ?? (fromInfo.Family == "contact" ? Refs(step, "list").FirstOrDefault() : null)
            ?? (from == AgentAction.UpdateEvent ? Refs(step, "calendar").FirstOrDefault() : null)
            ?? Refs(step, "parent").FirstOrDefault();
        var newName = Refs(step, "newName").FirstOrDefault() ?? Refs(step, "newTitle").FirstOrDefault();
        var person = Refs(step, "person").FirstOrDefault()
            ?? (thing?.Kind is "person" or "group" ? thing : null)
            ?? (ActionCatalog.IsMailAction(from) ? Refs(step, "sender").FirstOrDefault() : null);

        // The thing itself serves as the container when it is a container, of unknown kind, or
        // carries a well-known id; otherwise the destination found above is used.
        ApiAssistantRef? containerLike = thing?.Kind is "container" or "unknown" || thing?.Props?.WellKnown is not null ? thing : null;
        string? on = null;
        switch (info.Target)
        {
            case "folder":
                // Falls back to the folder the step already names when neither the thing nor a
                // destination gives one.
                if (!Cross("folder", containerLike?.Id ?? container?.Id ?? step.RefId("folder")))
                {
                    // Without a folder to carry, only a selection of mail messages still gives the step something to act on.
                    if (_t.Request.Selection?.Kind != ApiAssistantSelectionKind.Message) return null;
                }
                Cross("newName", newName?.Id);
                break;
            case "list":
                if (!Cross("list", containerLike?.Id ?? container?.Id)) return null;
                args.RemoveAll(a => a.Name == "list");
                Cross("newName", newName?.Id);
                break;
            case "mails":
                on = thing is null ? null : AsItem(thing).Id;
                if (to == AgentAction.MoveToFolder && !Cross("destination", container?.Id)) return null;
                // The mails target does not take folder or list arguments, so those left from a
                // folder or list action are removed.
                if (fromInfo.Target is "folder" or "list") args.RemoveAll(a => a.Name is "folder" or "list");
                break;
            case "events":
                on = thing is null ? null : AsItem(thing).Id;
                // An event step with no item, no selection, no upstream step and no when, attendee
                // or calendar filter has nothing to act on, so the rewrite is refused.
                if (on is null && step.On != "selection" && step.From is null && !step.Args.Any(a => a.Name is "when" or "attendee" or "calendar")) return null;
                Cross("newTitle", newName?.Id);
                if (from == AgentAction.RespondToEvent) args.RemoveAll(a => a.Name is "response" or "message");
                // Deleting an event the user does not own becomes declining it, so the response is
                // fixed to Decline.
                if (to == AgentAction.RespondToEvent && from == AgentAction.DeleteEvent) Add("response", "Decline");
                if (ActionCatalog.Creates(from))
                {
                    Cross("newStart", step.RefId("start"));
                    // When the start's date was assumed rather than said, the new start is applied
                    // to the whole series.
                    if (Refs(step, "start").FirstOrDefault()?.Time?.Assumed?.Contains("date") ?? false) Add("series", "true");
                }
                break;
            case "tasks":
                on = thing is null ? null : AsItem(thing).Id;
                if (on is null && step.On != "selection" && step.From is null && !step.Args.Any(a => a.Name is "due" or "list" or "overdue" or "important" or "myDay")) return null;
                if (to == AgentAction.UpdateTask && (ActionCatalog.Info(from).Target is "folder" or "list" || from == AgentAction.MoveToFolder || from == AgentAction.UpdateEvent)) args.RemoveAll(a => a.Name == "list");
                // The pattern binds tighter than &&, so this reads as (to is UpdateTask and from
                // is one of the three) and no container could be carried; a move without a target
                // list is refused.
                if (to == AgentAction.UpdateTask && from is AgentAction.MoveToFolder or AgentAction.AddContactToList or AgentAction.UpdateEvent && !Cross("toList", container?.Id)) return null;
                if (to == AgentAction.UpdateTask && from is AgentAction.UpdateEvent or AgentAction.RenameTaskList or AgentAction.RenameFolder) Cross("newTitle", newName?.Id);
                if (to == AgentAction.UpdateTask && ActionCatalog.Creates(from))
                {
                    Cross("newDue", step.RefId("due"));
                    Cross("toList", step.RefId("list"));
                    args.RemoveAll(a => a.Name == "list");
                    Add("setMyDay", step.Literal("myDay") == "true" ? "true" : null);
                    Add("setImportant", step.Literal("important") == "true" ? "true" : null);
                }
                break;
            case "contacts":
                if (!Cross("person", person?.Id)) return null;
                // The contact actions whose catalog entry carries a list need one.
                if (to is AgentAction.AddContactToList or AgentAction.RemoveContactFromList)
                {
                    if (!Cross("list", container?.Id)) return null;
                }
                break;
            case "none": // An update that becomes a new task: the old thing's words become the title, the rest is carried over.
                if (to == AgentAction.CreateTask && from == AgentAction.UpdateTask)
                {
                    // Requires at least one name, because AsContent takes the first name and
                    // throws on none.
                    if (thing is null || NamesOf(thing).Count == 0) return null;
                    Cross("title", AsContent(thing).Id);
                    Cross("due", step.RefId("newDue"));
                    Cross("list", step.RefId("toList"));
                    Add("myDay", step.Literal("setMyDay") == "true" ? "true" : null);
                    Add("important", step.Literal("setImportant") == "true" ? "true" : null);
                }
                break;
        }
        // A selection target is kept as it was; alternatives belonged to the old action and are
        // cleared.
        return step with { Action = to.ToString(), On = step.On == "selection" ? step.On : on, Args = args, Alt = null };

        // Carries a ref id over to the named place of the new action; false when there is none.
        bool Cross(string name, string? id)
        {
            if (id is null) return false;
            args.RemoveAll(a => a.Name == name);
            args.Add(new ApiAssistantArg(name, id));
            return true;
        }

        // Sets a literal of the new action; a null value sets nothing.
        void Add(string name, string? value)
        {
            if (value is null) return;
            args.RemoveAll(a => a.Name == name);
            args.Add(new ApiAssistantArg(name, null, null, value));
        }
    }

    /// <summary>
    /// The reference as an item named by its first name, keeping its well-known id. Items, people, groups and
    /// organisations are returned as they are; the made-up item is remembered per reference.
    /// </summary>
    private ApiAssistantRef AsItem(ApiAssistantRef r)
    {
        if (r.Kind is "item" or "person" or "group" or "org") return r;
        // The suffix keeps the made-up item apart from its source while SameThing strips it to
        // compare them as one.
        var id = r.Id + "~item";
        if (_synthetic.TryGetValue(id, out var made)) return made;
        var name = NamesOf(r).FirstOrDefault();
        _synthetic[id] = made = r with
        {
            Id = id,
            Kind = "item",
            By = r.By is "name" or "description" ? r.By : "name",
            Kinds = null,
            Members = null,
            Content = null,
            Props = new ApiAssistantRefProps(null, null, name, null, null, null, null, r.Props?.WellKnown, null)
        };
        return made;
    }

    /// <summary>
    /// The reference as dictated content: its first name, as text. Remembered per reference.
    /// </summary>
    private ApiAssistantRef AsContent(ApiAssistantRef r)
    {
        var id = r.Id + "~content";
        if (_synthetic.TryGetValue(id, out var made)) return made;
        // First throws when the reference has no names; callers must check first.
        var name = NamesOf(r).First();
        _synthetic[id] = made = new ApiAssistantRef(id, "content", "dictated", r.Text, name, null, null, null, null, null, new ApiAssistantContent("dictated", name), 1d, null, null);
        return made;
    }

    /// <summary>
    /// Whether two steps point at the same things: the same target and the same references per argument,
    /// an item made from a reference counting as that reference.
    /// </summary>
    private static bool SameThing(ApiAssistantStep a, ApiAssistantStep b)
    {
        // Arguments are sorted by name so order does not matter, e.g. On "e1" with b=r2 and a=r1
        // gives "e1|a=r1,b=r2". Arguments without references are ignored.
        static string Key(ApiAssistantStep s) => s.On + "|" + string.Join(",", s.Args.Where(x => x.Ref != null || (x.Refs?.Count > 0)).OrderBy(x => x.Name, StringComparer.Ordinal).Select(x => x.Name + "=" + (x.Ref ?? string.Join("+", x.Refs!))));
        // An item made from a reference counts as that reference, so "r1~item" and "r1" compare
        // equal.
        return Key(a).Replace("~item", "") == Key(b).Replace("~item", "");
    }

    private Evidence ContainerOk(ApiAssistantStep step, string argName, ItemKind kind, bool required = false)
    {
        var containers = Refs(step, argName).ToList();
        // No container named is fine unless one is required.
        if (containers.Count == 0) return required ? Evidence.Impossible : Evidence.Plausible;
        var worst = Evidence.Plausible;
        foreach (var r in containers)
        {
            if (r.Kind == "account")
            {
                // An account stands for its folders or calendars and adds no evidence; for any
                // other kind it cannot be the container.
                if (kind is ItemKind.Folder or ItemKind.Calendar) continue;
                return Evidence.Impossible;
            }
            if (r.Kind is "person" or "group" or "org" or "time" or "content" or "self") return Evidence.Impossible;
            // A stored synonym for this kind confirms the container outright.
            if (_brain.Find(BrainEntryKind.ContainerSynonym).Any(e => e.Subject.ItemKind == kind.ToString() && (ConceptMatches(e.Value, r) || e.SaidAs.Any(s => TextMatch.Same(s, r.Text))))) worst = worst.And(Evidence.Confirmed);
            else if (r.Props?.WellKnown is { } wk && kind == ItemKind.Folder && WellKnownContainers(wk, null).Any()) worst = worst.And(Evidence.Confirmed);
            else
            {
                // A container typed as another kind must match more closely.
                var typed = KindOfType(r.Props?.Type);
                var untyped = r.Props is not null ? r with { Props = r.Props with { Type = null } } : r;
                // A container already typed as another kind needs a near-exact match (0.95)
                // instead of 0.7; the type is cleared so the search itself does not filter on it.
                if (ContainerCandidates(untyped, kind, null).Any(x => x.Score >= (typed.HasValue && typed != kind ? .95 : .7))) worst = worst.And(Evidence.Confirmed);
                else
                    return new[] { ItemKind.Folder, ItemKind.Calendar, ItemKind.TaskList, ItemKind.Category, ItemKind.ContactList }.Where(k => k != kind).Any(k =>
                        ContainerCandidates(untyped, k, null).Any(x => x.Score >= .95))
                        ? Evidence.Impossible
                        : Evidence.Missing;
            }
        }
        // All containers matched; And combines them so the weakest evidence wins.
        return worst;
    }

    /// <summary>Whether the referenced thing exists as the right kind of thing; lookups are remembered per kind and names.</summary>
    private async Task<Evidence> ItemExistsAsync(ApiAssistantStep step, ApiAssistantRef? thing, ItemKind kind, CancellationToken ct)
    {
        // A selection needs no lookup; only its kind is checked.
        if (step.On == "selection") return SelectionKindMatches(kind) ? Evidence.Plausible : Evidence.Impossible;
        if (step.From is ApiAssistantStepLink link)
        {
            // An upstream step's result: only a resolved step of another kind rules it out.
            return _resolved.TryGetValue(link.Step, out var up) && ActionCatalog.ItemKindOf(up.Action) != kind ? Evidence.Impossible : Evidence.Plausible;
        }
        if (thing is null || thing.By == "pronoun" || thing.Kind is "self" or "time") return Evidence.Plausible;
        if (thing.Kind is "person" or "group" or "org") return Evidence.Impossible;
        // An unknown reference whose allowed kinds exclude items cannot be an item.
        if (thing.Kind == "unknown" && thing.Kinds is { Count: > 0 } allowed && !allowed.Contains("item")) return Evidence.Impossible;
        var nouns = NamesOf(thing);
        if (nouns.Count == 0) return Evidence.Plausible;
        // Cache key is the kind plus the normalised names, e.g. "Task:report|budget", so the same
        // names looked up as tasks and as events are kept apart.
        var key = kind + ":" + string.Join("|", nouns.Select(TextMatch.Key));
        if (!_exists.TryGetValue(key, out var exists))
        {
            foreach (var noun in nouns)
                if (exists = kind == ItemKind.Task
                    ? (await _q.FindTasksAsync(null, TaskQuery.Empty with { TitleWords = noun, IncludeCompleted = true, Limit = 1 }, 1, ct).ConfigureAwait(false)).Count > 0
                    : await FirstEventAsync(thing, ct, oneName: noun).ConfigureAwait(false) != null)
                    break;
            _exists[key] = exists;
        }
        return exists ? Evidence.Confirmed : Evidence.Missing;
    }

    /// <summary>
    /// The FIRST event the reference names, remembered per name. Null when nothing matches.
    /// </summary>
    private async Task<AgentEventSummary?> FirstEventAsync(ApiAssistantRef? thing, CancellationToken ct, string? oneName = null)
    {
        foreach (var name in oneName is not null ? [oneName] : NamesOf(thing))
        {
            var key = TextMatch.Key(name);
            if (!_eventByTitle.TryGetValue(key, out var f))
            {
                var found = await _q.FindEventsAsync(null, EventQuery.Empty with { TitleWords = name, Limit = 1 }, 1, ct).ConfigureAwait(false);
                // A miss is cached as null too, so a name that found nothing is not queried again.
                _eventByTitle[key] = f = found.Count > 0 ? found[0] : null;
            }
            if (f is not null) return f;
        }
        return null;
    }

    /// <summary>
    /// Whether declining or deleting the named event fits who owns it: deleting is allowed for an event the user
    /// organises that is not an invitation, declining for any other. Everything else, and an event that cannot
    /// be found, is allowed.
    /// </summary>
    private async Task<bool> OwnershipAllowsAsync(ApiAssistantStep step, AgentAction action, ApiAssistantRef? thing, CancellationToken ct)
    {
        bool declines = action == AgentAction.RespondToEvent && string.Equals(step.Literal("response"), "Decline", StringComparison.OrdinalIgnoreCase);
        if (!declines && action != AgentAction.DeleteEvent) return true;
        // Without a concrete named event, such as a pronoun, a selection or an upstream result,
        // ownership cannot be checked here and the step is allowed.
        if (thing is null || thing.By == "pronoun" || step.On == "selection" || step.From is not null) return true;
        // Treated as an invitation when the item is typed so, when any argument points at an
        // organizer reference, or when any person reference in the request is an organizer.
        bool invitation = string.Equals(thing.Props?.ItemType, "invitation", StringComparison.OrdinalIgnoreCase)
            || step.Args.SelectMany(a => (IReadOnlyList<string>?)a.Refs ?? (a.Ref is null ? [] : [a.Ref])).Select(Ref).Any(r => r?.Role == "organizer")
            || R.Refs.Any(r => r.Role == "organizer" && r.Kind == "person");
        var e = await FirstEventAsync(thing, ct).ConfigureAwait(false);
        if (e is null) return true;
        // Only an event the user organises that is not an invitation counts as owned.
        bool qualified = e.IsOrganizer && !invitation;
        // Deleting needs an owned event; declining needs one that is not owned, so the user cannot
        // decline their own event.
        return declines ? !qualified : qualified;
    }
}
