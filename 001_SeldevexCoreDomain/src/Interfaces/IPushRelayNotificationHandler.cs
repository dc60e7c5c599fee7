/*
 * Handles one push payload of string pairs and returns an outcome.
 */
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Interfaces;

public interface IPushRelayNotificationHandler
{
    Task<PushRelayNotificationOutcome> HandleAsync(IReadOnlyDictionary<string, string> payload, CancellationToken cancellationToken = default);
}
