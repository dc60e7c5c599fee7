/*
 * Gets a per-account substrate task token as a string and, through a separate call, ensures that
 * account's substrate task consent.
 */
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Entities.Shared;

namespace Seldevex.Core.Domain.Interfaces;

public interface ISubstrateTaskTokenProvider
{
    Task<string> GetSubstrateTaskTokenAsync(MailAccount account, CancellationToken cancellationToken = default);
    Task EnsureSubstrateTaskConsentAsync(MailAccount account, CancellationToken cancellationToken = default);
}
