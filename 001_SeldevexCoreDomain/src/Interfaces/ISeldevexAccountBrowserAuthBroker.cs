/*
 * Declares one asynchronous browser authorization call that takes an authorization URI and a
 * callback scheme and yields a URI.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevex.Core.Domain.Interfaces;

public interface ISeldevexAccountBrowserAuthBroker
{
    Task<Uri> AuthorizeAsync(Uri authorizationUri, string callbackScheme, CancellationToken cancellationToken);
}
