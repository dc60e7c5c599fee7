using System;
using System.Collections.Generic;

namespace Seldevex.Agent.Runtime.Plan;

public sealed record ResolvedPlanDraft(IReadOnlyList<DraftStep> Steps);

public sealed record DraftStep(int N, AgentAction Action, string Gloss, bool Resolved);

public sealed record ItemRef(ItemKind Kind, Guid? AccountId, string Id)
{
    public string Key => $"{Kind}:{(AccountId == null ? "" : AccountId.ToString())}:{Id}";

    public static ItemRef? Parse(string key)
    {
        // Null input returns null instead of throwing, as do unknown kinds and keys without two
        // colons.
        if (key == null)
            return null;

        // Split caps at three parts so an Id that itself contains colons stays whole in parts[2].
        var parts = key.Split(':', 3);
        if (parts.Length != 3 || !Enum.TryParse<ItemKind>(parts[0], out var kind))
            return null;

        // An empty or unparseable account field both yield a null AccountId, so a malformed Guid
        // is dropped rather than rejected.
        return new ItemRef(kind, parts[1].Length == 0 ? null : Guid.TryParse(parts[1], out var accountId) ? accountId : null, parts[2]);
    }

    public static ItemRef Contact(string address) =>
        new(ItemKind.Contact, null, address);

    public static ItemRef Account(Guid id) =>
        new(ItemKind.Account, id, id.ToString());

    public static ItemRef Folder(Guid accountId, Guid id) =>
        new(ItemKind.Folder, accountId, id.ToString());

    public static ItemRef Calendar(Guid accountId, Guid id) =>
        new(ItemKind.Calendar, accountId, id.ToString());

    public static ItemRef TaskList(Guid accountId, Guid id) =>
        new(ItemKind.TaskList, accountId, id.ToString());

    public static ItemRef Category(Guid accountId, Guid id) =>
        new(ItemKind.Category, accountId, id.ToString());

    public static ItemRef ContactList(Guid id) =>
        new(ItemKind.ContactList, null, id.ToString());

    public static ItemRef Sender(string addressOrDomain) =>
        new(ItemKind.Sender, null, addressOrDomain);
}
