/*
 * Holds one sync batch: read-only lists of contacts to upsert and of deleted remote ids, plus the
 * next delta token.
 */
using System.Collections.Generic;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Models.Contacts;

public record ContactSynchronizationBatch(
    IReadOnlyList<AccountContact> Upserts,
    IReadOnlyList<string> DeletedRemoteIds,
    string NextDeltaToken);
