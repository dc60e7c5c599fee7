using System;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevex.Core.Domain.Interfaces;

public interface IAutoDiscoveryService
{
    /// <summary>
    /// The CalDAV service URL of the address's domain (RFC 6764), or null when none is found.
    /// </summary>
    Task<Uri> DiscoverCalDavServiceUriAsync(string emailAddress, CancellationToken cancellationToken = default);
}
