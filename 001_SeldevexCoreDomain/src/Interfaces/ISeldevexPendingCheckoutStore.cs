/*
 * Holds at most one pending add-on checkout product per account id, which can be saved, read back
 * or cleared.
 */
using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Interfaces;

public interface ISeldevexPendingCheckoutStore
{
    void Save(Guid accountId, SeldevexAddOnProductType product);

    SeldevexAddOnProductType? Get(Guid accountId);

    void Clear(Guid accountId);
}
