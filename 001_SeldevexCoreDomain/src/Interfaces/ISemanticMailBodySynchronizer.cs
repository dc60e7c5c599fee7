/*
 * Fetches the semantic content of one mail body, identified by a locator, asynchronously and with
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Intelligence;

namespace Seldevex.Core.Domain.Interfaces;

public interface ISemanticMailBodySynchronizer
{
    Task<SemanticMailContent> GetSemanticBodyAsync(
        MailBodyLocator locator,
        CancellationToken cancellationToken = default);
}
