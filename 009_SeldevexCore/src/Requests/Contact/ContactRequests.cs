using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Requests.Contact;

/// <summary>
/// A change to a contact list: its own data, or members added (AddedContactIds) or removed (RemovedContactIds).
/// </summary>
public sealed class ContactListRequest : RequestBase
{
    public ContactListRequest(ContactSynchronizerOperation operation, ContactList list, ContactList originalList, IReadOnlyList<Guid> addedContactIds, IReadOnlyList<Guid> removedContactIds)
    {
        Operation = operation;
        List = list;
        OriginalList = originalList;
        AddedContactIds = addedContactIds ?? Array.Empty<Guid>();
        RemovedContactIds = removedContactIds ?? Array.Empty<Guid>();
    }

    public ContactSynchronizerOperation Operation { get; }
    public ContactList List { get; }
    public ContactList OriginalList { get; }
    public IReadOnlyList<Guid> AddedContactIds { get; }
    public IReadOnlyList<Guid> RemovedContactIds { get; }
    /// <summary>
    /// The list's account; a list without one is sent under Guid.Empty.
    /// </summary>
    public Guid MailAccountId => List.MailAccountId is Guid accountId ? accountId : Guid.Empty;
}

/// <summary>
/// Sets a contact's whole set of categories on the server.
/// </summary>
public sealed class ContactCategoryRequest : RequestBase
{
    public ContactCategoryRequest(AccountContact contact, IEnumerable<MailCategory> categories)
    {
        Contact = contact;
        Categories = categories?.ToList() ?? new List<MailCategory>();
    }

    public AccountContact Contact { get; }
    public IReadOnlyList<MailCategory> Categories { get; }
}

public enum ApplicationLocalContactOperation
{
    SetFavorite
}

/// <summary>
/// A contact change that stays on this device (favourites are not synchronized).
/// </summary>
public sealed record ApplicationLocalContactRequest(ApplicationLocalContactOperation Operation, AccountContact Contact, AccountContact OriginalContact);
