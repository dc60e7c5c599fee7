using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Agent.Runtime.Plan;
using Seldevex.Agent.Runtime.Ports;
using Seldevex.Core.Domain.Entities.Calendar;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Agent.Runtime.Resolve;

/// <summary>
/// The snapshot grounding is built from: every account and its folders / calendars / task lists / categories,
/// flattened into <see cref="Container"/>s and <see cref="AccountEntry"/>s. Loaded once per plan — grounding is
/// context, never a tool result. No domain logic: it lists and flattens what domain methods return.
/// </summary>
public sealed class DomainIndex
{
    /// <summary>
    /// Empty until LoadAsync fills it; the index is never refreshed, so later account changes need
    /// a fresh load.
    /// </summary>
    public IReadOnlyList<AccountEntry> Accounts { get; private init; } = Array.Empty<AccountEntry>();

    public IReadOnlyList<ContactList> ContactLists { get; private init; } = Array.Empty<ContactList>();

    /// <summary>
    /// A container (folder / calendar / list / category) together with its account, in a flat shape the
    /// grounding renderer and resolution can use without re-walking the tree.
    /// </summary>
    public sealed record Container(ItemKind Kind, Guid AccountId, Guid Id, string Name, string? Path,
        SpecialFolderType? Special, bool IsPrimary, bool IsDefault, bool ReadOnly)
    {
        /// <summary>
        /// The id is carried as a string so folder, calendar, list, category and contact-list refs
        /// share one ItemRef shape.
        /// </summary>
        public ItemRef Ref => new(Kind, AccountId, Id.ToString());
    }

    public IReadOnlyList<Container> Containers { get; private init; } = Array.Empty<Container>();

    /// <summary>
    /// Returns null both for a null id and for an id with no loaded account; when ids repeat, the
    /// first account in load order wins.
    /// </summary>
    public AccountEntry? Account(Guid? id) => id is null ? null : Accounts.FirstOrDefault(a => a.Id == id);

    public static async Task<DomainIndex> LoadAsync(IAgentDomainQueries queries, CancellationToken ct)
    {
        var accounts = new List<AccountEntry>();
        var containers = new List<Container>();

        // Each account costs five sequential queries, so load time grows with the account count.
        var allAccounts = await queries.GetAccountsAsync(ct).ConfigureAwait(false);
        // Accounts are walked by their Order value, so Accounts and Containers keep that order and
        // FirstOrDefault lookups favour earlier accounts.
        foreach (var account in allAccounts.OrderBy(a => a.Order))
        {
            // Empty or null alias addresses are dropped here so AllAddresses never yields blanks.
            var aliases = (await queries.GetAliasesAsync(account.Id, ct).ConfigureAwait(false))
                .Select(a => a.AliasAddress).Where(a => !string.IsNullOrEmpty(a)).ToList();
            var folders = await queries.GetFoldersAsync(account.Id, ct).ConfigureAwait(false);
            var calendars = await queries.GetCalendarsAsync(account.Id, ct).ConfigureAwait(false);
            var lists = await queries.GetTaskListsAsync(account.Id, ct).ConfigureAwait(false);
            var categories = await queries.GetCategoriesAsync(account.Id, ct).ConfigureAwait(false);

            accounts.Add(new AccountEntry(account, aliases, folders, calendars, lists, categories));

            // Containers flattened (hidden folders and the category / more pseudo-folders aren't shown).
            containers.AddRange(folders
                .Where(f => !f.IsHidden && f.SpecialFolderType != SpecialFolderType.Category
                                       && f.SpecialFolderType != SpecialFolderType.More)
                .Select(f => new Container(ItemKind.Folder, account.Id, f.Id, f.ResolvedDisplayName ?? "",
                    f.FolderName, f.SpecialFolderType, false, false, false)));
            // For calendars and task lists the same flag fills both IsPrimary and IsDefault, so
            // Primary finds the primary calendar or default list; folders and categories never set
            // it.
            containers.AddRange(calendars.Select(c => new Container(ItemKind.Calendar, account.Id, c.Id,
                c.Name ?? "", null, null, c.IsPrimary, c.IsPrimary, c.IsReadOnly)));
            containers.AddRange(lists.Select(l => new Container(ItemKind.TaskList, account.Id, l.Id,
                l.Title ?? "", null, null, l.IsDefault, l.IsDefault, l.IsReadOnly)));
            containers.AddRange(categories.Select(c => new Container(ItemKind.Category, account.Id, c.Id,
                c.Name ?? "", null, null, false, false, false)));
        }

        // Contact lists are kept whole as well as flattened, since a Container keeps only id, name
        // and account.
        var contactLists = await queries.GetContactListsAsync(ct).ConfigureAwait(false);
        // Contact lists are loaded once for all accounts rather than per account; one without a
        // mail account gets Guid.Empty, so any non-empty account scope leaves it out.
        containers.AddRange(contactLists.Select(l => new Container(ItemKind.ContactList,
            l.MailAccountId ?? Guid.Empty, l.Id, l.Name ?? "", null, null, false, false, false)));

        return new DomainIndex { Accounts = accounts, ContactLists = contactLists, Containers = containers };
    }

    /// <summary>Well-known folder keys translate to a SpecialFolderType on resolution.</summary>
    public static SpecialFolderType? SpecialOf(string wellKnown) => wellKnown switch
    {
        "inbox" => SpecialFolderType.Inbox,
        "sent" => SpecialFolderType.Sent,
        "archive" => SpecialFolderType.Archive,
        "trash" => SpecialFolderType.Deleted,
        "junk" => SpecialFolderType.Junk,
        "drafts" => SpecialFolderType.Draft,
        "starred" => SpecialFolderType.Starred,
        "important" => SpecialFolderType.Important,
        _ => null
    };

    /// <summary>Containers of one kind, optionally scoped to accounts.</summary>
    public IEnumerable<Container> ContainersOf(ItemKind kind, IReadOnlyList<Guid>? accountScope) =>
        Containers.Where(c => c.Kind == kind &&
                              (accountScope is null || accountScope.Count == 0 || accountScope.Contains(c.AccountId)));

    /// <summary>Special folders of a given type, across the given (or all) accounts.</summary>
    public IEnumerable<Container> SpecialFolders(SpecialFolderType special, IReadOnlyList<Guid>? accountScope) =>
        ContainersOf(ItemKind.Folder, accountScope).Where(c => c.Special == special);

    /// <summary>The default/primary container of a kind for an account (e.g. primary calendar, default task list).</summary>
    public Container? Primary(ItemKind kind, Guid accountId) =>
        Containers.FirstOrDefault(c => c.Kind == kind && c.AccountId == accountId && c.IsPrimary);

    /// <summary>
    /// Gives an empty string for an account without a name and null when the account isn't loaded.
    /// </summary>
    public string? AccountName(Guid? accountId) => Account(accountId)?.Name;

    /// <summary>
    /// One account together with its aliases, folders, calendars, task lists and categories.
    /// </summary>
    public sealed record AccountEntry(MailAccount Account, IReadOnlyList<string> Aliases,
        IReadOnlyList<MailItemFolder> Folders,
        IReadOnlyList<AccountCalendar> Calendars,
        IReadOnlyList<AccountTaskList> TaskLists,
        IReadOnlyList<MailCategory> Categories)
    {
        public Guid Id => Account.Id;

        /// <summary>
        /// A null address becomes empty here and is then filtered out of AllAddresses.
        /// </summary>
        public string Address => Account.Address ?? "";

        public string Name => Account.Name ?? "";

        /// <summary>
        /// The primary address comes first, then aliases; duplicates are not removed.
        /// </summary>
        public IEnumerable<string> AllAddresses => new[] { Address }.Concat(Aliases).Where(a => !string.IsNullOrEmpty(a));
    }
}
