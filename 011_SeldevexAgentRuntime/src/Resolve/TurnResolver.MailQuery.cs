using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Mail.Api.Contracts.Assistant;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Agent.Runtime.Reading;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// Step 4 - RESOLVE, deterministic. Turns the LLM's labelled structure into concrete data.
/// Everything in this file is given what the LLM parsed out of text and matches that data
/// against reference maps. None of it reads raw text.
/// </summary>
public sealed partial class TurnResolver
{
    /// <summary>Maps a resolved step to the hand-rolled plan: containers, people and the local-date window.</summary>
    public async Task<MailQuery> ResolveMailQueryAsync(AssistantStep step, AgentAction action, AccountScope scope, AssistantRef? item, CancellationToken ct)
    {
        // Each folder fallback below runs only while the list is still empty, so the first source
        // that yields folders wins and later ones are skipped.
        var q = MailQuery.Empty;
        var folders = await ResolveContainersAsync(step, action, "folder", scope, ct: ct).ConfigureAwait(false);
        if (folders.Count == 0 && item?.Props?.WellKnown is { } wk)
            folders = WellKnownContainers(wk, scope.Ids).ToList();
        if (folders.Count == 0 && item != null && item.Kind == "container")
            folders = await ResolveContainersAsync(
                step with { Args = [.. step.Args, new("folder", item.Id)] },
                action, "folder", scope, ct: ct).ConfigureAwait(false);
        if (folders.Count == 0 && step.N == 1 && !Refs(step, "folder").Any())
        {
            // Only for the first step and only when it names no folder: a container the model
            // mentioned by name or description but tied to no step is taken as that step's folder,
            // unless its type says it is not a folder.
            var orphan = OrphanRefs("container").Where(r => r.By is "name" or "description" && KindOfType(r.Props?.Type) is null or ItemKind.Folder).ToList();
            if (orphan.Count > 0)
                folders = await ResolveContainersAsync(step with
                {
                    Args = [.. step.Args, .. orphan.Select(o => new AssistantArg("folder", o.Id))]
                }, action, "folder", scope, ct: ct).ConfigureAwait(false);
        }
        // The model sometimes shelves a folder as an item (kinds [container]) when it wasn't sure.
        // The reading above is part of the same attempt: only once it has come up empty does a new one run.
        if (folders.Count == 0
            && item != null
            && item.Kind == "unknown"
            && (item.Kinds ?? new()).Contains("container"))
        {
            // When the account was already answered for this step, or the item may also be an
            // account, this reading is skipped so the folder guess does not compete with it.
            var resolved = _t.Answers.ContainsKey($"{step.N}:account") || (item.Kinds ?? new()).Contains("account")
                ? null
                : await ResolveUnknownAsync(step, item, "on", ct).ConfigureAwait(false);
            if (resolved is { Kind: ItemKind.Folder } folder && Find(folder) is { } container)
                folders = [container];
        }
        if (folders.Count == 0 && item != null && action == AgentAction.MoveToFolder && scope.One is { } accountId)
        {
            // A move with no source folder searches the single account's inbox; with several
            // accounts in scope there is no one inbox to pick, so the search stays over all
            // folders.
            var inbox = _index.Containers.FirstOrDefault(c => c.AccountId == accountId && c.Kind == ItemKind.Folder && c.Special == SpecialFolderType.Inbox);
            if (inbox != null) folders = [inbox];
        }
        // Non-folder containers are dropped from FolderIds, but they still count toward
        // AllFolders, which is set only when nothing at all was found.
        q = q with
        {
            FolderIds = folders.Where(f => f.Kind == ItemKind.Folder).Select(f => f.Id).ToList(),
            AllFolders = folders.Count == 0
        };
        var senders = Refs(step, "sender").ToList();
        // The first step may name its person as a recipient only, so those refs are used as
        // senders when no sender ref exists.
        if (senders.Count == 0 && step.N == 1)
            senders = [.. R.Refs.Where(r => r.Role == "recipient")];
        var org = new List<string>();
        var words = new List<string>();
        var morePeople = new List<string>();
        var counter = 0;
        foreach (var sender in senders.SelectMany(Expand))
        {
            // The counter runs across the expanded senders, so each one gets its own source path
            // even when one ref expands to several.
            var sourceSubPath = $"sender[{counter++}]";
            if (sender.Kind == "org") // "the Postbank stuff" - account names, maildomain, or the model's name
            {
                var o = await ResolveOrgFilterAsync(step, sender, sourceSubPath, ct).ConfigureAwait(false);
                org.AddRange(o.Addresses);
                morePeople.AddRange(o.Domains);
                if (o.Words != null) words.Add(o.Words);
            }
            else // a person - resolved from where THEY are referenced, not by address shape
            {
                var p = await ResolvePersonAsync(step, sender, sourceSubPath, PersonUse.Filter, ct, scope.One).ConfigureAwait(false);
                org.AddRange(p.People.Select(r => r.Address));
                if (p.Words != null) words.Add(p.Words);
            }
        }
        // Addresses and bare sender domains are matched by DB operators, names as words.
        morePeople.AddRange(org.Where(TextMatch.LooksLikeDomain)); // "By contoso.com"
        // Domains are moved out of the address list so they reach SenderDomains and are not also
        // matched as exact addresses.
        org.RemoveAll(TextMatch.LooksLikeDomain);
        if (org.Count > 0) AddPeople("sender", org.Select(a => new Recipient(a)));
        // recipients
        var people = await ResolvePeopleAsync(step, "recipient", PersonUse.Recipient, ct).ConfigureAwait(false);
        var period = Period(step, "period", item);
        // filterFlags - a free word is an exact enum, matched by the handlers
        var flags = MailStateFlags.Any;
        // The state words add up, so "unread flagged" sets Unread and Flagged together; words that
        // match none of these are ignored.
        foreach (var s in item?.Props?.State ?? [])
        {
            var v = TextMatch.Fold(s);
            if (v == "unread") flags |= MailStateFlags.Unread;
            else if (v == "read") flags |= MailStateFlags.Read;
            else if (v.StartsWith("flag") || v.StartsWith("star")) flags |= MailStateFlags.Flagged;
            else if (v.Contains("attach")) flags |= MailStateFlags.HasAttachments;
            else if (v == "important") flags |= MailStateFlags.Important;
            else if (v == "draft") flags |= MailStateFlags.Draft;
        }
        var senderKind = SenderKindOf(item?.Props?.ItemType); // "whose invites" - what the item IS, not what the caller checks
        // The item's type takes precedence; the kind is read from the filter word only when the
        // type gives none.
        if (senderKind == SenderKind.Any && item != null) senderKind = FilterWordKind(item); // "the prestashop mails" - a word, not the sender
        var text = item?.Props?.Topic ?? item?.Props?.Thread; // "the puzzle mail" - matched against subject + senders
        var limit = LimitOf(step.Scope);
        // A single-message action with no scope and no count works on one mail, so the limit
        // becomes 1 instead of 0.
        if (limit == 0 && step.Scope == null && !ActionCatalog.IsFind(action)
            && action is AgentAction.Summarize or AgentAction.Translate or AgentAction.CopyCode or AgentAction.Unsubscribe or AgentAction.CreateReplyDraft)
            limit = 1;
        return q with
        {
            SenderAddresses = org.Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
            SenderDomains = morePeople.Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
            SenderWords = words.Count == 0 ? null : String.Join(" ", words),
            RecipientAddresses = people.People.Select(p => p.Address).ToList(),
            Text = text,
            ItemType = item?.Props?.ItemType,
            Flags = flags,
            SenderKind = senderKind,
            From = period.Start,
            To = period.End,
            Limit = limit,
            Order = step.Scope == "superlative:oldest" ? ResultOrder.Oldest : ResultOrder.Newest,
            Negated = step.Neg // "except"
        };
    }
}
