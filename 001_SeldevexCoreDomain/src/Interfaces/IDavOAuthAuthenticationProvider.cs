using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Connectivity;

namespace Seldevex.Core.Domain.Interfaces;

public interface IDavOAuthAuthenticationProvider
{
    /// <summary>
    /// The bearer profile of an OAuth account for the DAV service, or null when the account has none.
    /// </summary>
    Task<DavAuthenticationProfile> TryCreateForAccountAsync(Guid accountId, CustomServerInformation serverInformation, DavServiceKind serviceKind, Uri serviceUri, CancellationToken cancellationToken = default);
}
