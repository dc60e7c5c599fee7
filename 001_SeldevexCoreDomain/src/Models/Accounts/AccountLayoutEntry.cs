using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// One row in the account shell navigation tree: either a standalone account leaf
/// (<see cref="Account"/>) or a group header (<see cref="Group"/>) that owns its member accounts
/// as <see cref="Children"/>.
/// </summary>
public sealed class AccountLayoutEntry
{
    public AccountLayoutEntryKind Kind { get; }
    public Guid Id { get; }
    public MailAccount Account { get; private init; }
    public MergedInbox Group { get; private init; }

    /// <summary>
    /// Child leaves rendered under a <see cref="AccountLayoutEntryKind.Group"/> entry.
    /// Empty for <see cref="AccountLayoutEntryKind.Account"/>.
    /// </summary>
    public List<AccountLayoutEntry> Children { get; } = [];

    /// <summary>
    /// A missing Account or Group gives an empty string, never null.
    /// </summary>
    public string Name => Kind switch
    {
        AccountLayoutEntryKind.Group => Group?.Name ?? string.Empty,
        _ => Account?.Name ?? string.Empty
    };

    /// <summary>
    /// The constructor is private, so entries come only from ForAccount or ForGroup, and exactly
    /// one of Account or Group is set.
    /// </summary>
    private AccountLayoutEntry(AccountLayoutEntryKind kind, Guid id)
    {
        Kind = kind;
        Id = id;
    }

    /// <summary>
    /// Id mirrors account.Id. A null account throws here.
    /// </summary>
    public static AccountLayoutEntry ForAccount(MailAccount account) =>
        new(AccountLayoutEntryKind.Account, account.Id) { Account = account };

    public static AccountLayoutEntry ForGroup(MergedInbox group) =>
        new(AccountLayoutEntryKind.Group, group.Id) { Group = group };

    /// <summary>
    /// Returns the leaf accounts this entry represents: a single account for an Account entry,
    /// every member account for a Group entry.
    /// </summary>
    public List<MailAccount> GetAccounts()
    {
        if (Kind == AccountLayoutEntryKind.Group)
        {
            // Recurses into children. A group with no children yields an empty list.
            return [.. Children.SelectMany(child => child.GetAccounts())];
        }

        // An Account entry without an account contributes nothing instead of a null item.
        return Account != null ? [Account] : [];
    }
}
