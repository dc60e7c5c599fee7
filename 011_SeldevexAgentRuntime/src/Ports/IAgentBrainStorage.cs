using System.Threading;
using System.Threading.Tasks;

namespace Seldevex.Agent.Runtime.Ports;

/// <summary>
/// Where a private brain lives on one device.
/// </summary>
public interface IAgentBrainStorage
{
    /// <summary>
    /// Null means no stored document on this device.
    /// </summary>
    Task<byte[]?> ReadAsync(CancellationToken ct);
    Task WriteAsync(byte[] document, CancellationToken ct);
    Task DeleteAsync(CancellationToken ct);

    /// <summary>
    /// Secrets are kept by name, separately from the document.
    /// </summary>
    byte[]? ReadSecret(string name);
    void WriteSecret(string name, byte[] value);
    void DeleteSecret(string name);
}
