using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Accounts;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Non-interactive key resolution for snapshot manifests.
/// The shared export key is used automatically: DPAPI-protected (machine-bound) when
/// available, otherwise a synchronized copy that other profiles decrypt silently with
/// the shared password. The password prompt is only the fallback when no key is cached.
/// </summary>
public interface ISyncSnapshotKeyService
{
    /// <summary>
    /// Derivation needs the same parameters again, so keep the ones a key was created with.
    /// </summary>
    SyncSnapshotKeyParameters CreateParameters();

    /// <summary>
    /// A null result means no key was derived; treat it as failure, not as a usable key.
    /// </summary>
    Task<SyncSnapshotKey?> DeriveAsync(
        string secret,
        SyncSnapshotKeyParameters parameters,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the machine-local copies of cached snapshot key material (the legacy
    /// DPAPI-protected key). The password-encrypted synchronized cache is the portable
    /// fallback shared with other profiles, so it is deliberately left in place.
    /// </summary>
    void DeleteLegacyKeyCache();
}
