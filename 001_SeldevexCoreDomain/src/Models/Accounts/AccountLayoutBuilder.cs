using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Builds the shell account tree (<see cref="AccountLayoutEntry"/>) by joining the user's
/// ordered account list with the merged inbox list.
/// </summary>
public static class AccountLayoutBuilder
{
    /// <summary>
    /// Walks <paramref name="orderedAccounts"/> in saved order. Ungrouped accounts become
    /// Account entries; grouped accounts are folded into a Group entry whose position on
    /// the rail equals the FIRST member's position. Subsequent members join the same group
    /// row's Children in their own saved order.
    /// </summary>
    public static List<AccountLayoutEntry> Build(IEnumerable<MailAccount> orderedAccounts, IEnumerable<MergedInbox> groups)
    {
        // Null groups and a null sequence are ignored. A repeated group Id keeps its first
        // occurrence, so ToDictionary cannot throw on duplicate keys.
        var groupById = (groups ?? [])
            .Where(group => group != null)
            .GroupBy(group => group.Id)
            .ToDictionary(group => group.Key, group => group.First());

        var entries = new List<AccountLayoutEntry>();
        var entryByGroupId = new Dictionary<Guid, AccountLayoutEntry>();

        foreach (var account in orderedAccounts ?? [])
        {
            if (account == null) continue;

            // An account whose MergedInboxId matches no known group is shown standalone, not
            // dropped.
            if (account.MergedInboxId is Guid groupId && groupById.TryGetValue(groupId, out var group))
            {
                // The group row is placed when its first member is met. For example, A(g1), B,
                // C(g1) gives [g1{A, C}, B].
                if (!entryByGroupId.TryGetValue(groupId, out var groupEntry))
                {
                    groupEntry = AccountLayoutEntry.ForGroup(group);
                    entryByGroupId.Add(groupId, groupEntry);
                    entries.Add(groupEntry);
                }

                groupEntry.Children.Add(AccountLayoutEntry.ForAccount(account));
                continue;
            }

            entries.Add(AccountLayoutEntry.ForAccount(account));
        }

        // Groups with no member in orderedAccounts get no row.
        return entries;
    }

    /// <summary>
    /// Flattens a tree of <see cref="AccountLayoutEntry"/> into an ordered account list.
    /// Group entries contribute their nested children in their own order.
    /// </summary>
    public static List<MailAccount> Flatten(IEnumerable<AccountLayoutEntry> entries) =>
        [.. (entries ?? []).SelectMany(entry => entry.GetAccounts())];
}
