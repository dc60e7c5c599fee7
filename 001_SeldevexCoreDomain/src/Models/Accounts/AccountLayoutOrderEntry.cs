/*
 * Records one layout row's Id together with its children's Ids in order.
 */
using System;
using System.Collections.Generic;

namespace Seldevex.Core.Domain.Models.Accounts;

public sealed record AccountLayoutOrderEntry(Guid Id, List<Guid> ChildIds);
