using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Contacts;

namespace Seldevex.Core.Services;

public interface IContactService
{
    Task<List<ContactCreateDestination>> GetCreateDestinationsAsync();

    Task<PagedContactsResult> GetContactsPageAsync(ContactQueryFilter filter, int offset, int limit, ContactSortOrder sortOrder);

    /// <summary>
    /// Stored contacts that carry one of the addresses; a null account searches every account.
    /// </summary>
    Task<List<AccountContact>> GetContactsByAddressesAsync(Guid? accountId, IEnumerable<string> addresses);
}

/// <summary>
/// Reads single contacts; the application's contact service implements it beside <see cref="IContactService"/>.
/// </summary>
public interface IContactQueryService
{
    Task<AccountContact> GetContactAsync(Guid contactId);

    Task<ContactList> GetContactListAsync(Guid contactListId);
}
