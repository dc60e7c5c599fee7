/*
 * Reads the current startup behavior and turns it on or off; both calls report the resulting
 * behavior as a StartupBehaviorResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Interfaces;

public interface IStartupIntegrationService
{
    Task<StartupBehaviorResult> GetCurrentBehaviorAsync(CancellationToken cancellationToken = default);

    Task<StartupBehaviorResult> SetEnabledAsync(bool isEnabled, CancellationToken cancellationToken = default);
}
