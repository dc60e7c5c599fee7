using System.Threading;
using System.Threading.Tasks;

namespace Seldevex.Agent.Runtime.Ports;

/// <summary>
/// A remote place for one private brain file.
/// </summary>
public interface IBrainSyncTransport
{
    /// <summary>
    /// Returns the current remote revision.
    /// </summary>
    Task<string> GetRevisionAsync(CancellationToken ct);

    Task<BrainBlob?> DownloadAsync(CancellationToken ct);

    /// <summary>
    /// Takes the revision the caller last saw and returns the new one.
    /// </summary>
    Task<string> UploadAsync(byte[] blob, string? ifMatchRevision, CancellationToken ct);

    /// <summary>Deletes the remote file.</summary>
    Task DeleteAsync(CancellationToken ct);
}
