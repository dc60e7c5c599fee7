/*
 * Carries one page of contacts with the total count, a has-more flag, and the offset and page size
 * it describes.
 */
using System.Collections.Generic;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Models.Contacts;

public record PagedContactsResult(
    IReadOnlyList<AccountContact> Contacts,
    int TotalCount,
    bool HasMore,
    int Offset,
    int PageSize);
