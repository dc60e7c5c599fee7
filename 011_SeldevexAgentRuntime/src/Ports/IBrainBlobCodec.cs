using Seldevex.Agent.Runtime.Brain;

namespace Seldevex.Agent.Runtime.Ports;

/// <summary>
/// Turns the document into the stored blob and back.
/// </summary>
public interface IBrainBlobCodec
{
    byte[] Encrypt(BrainDocument document, byte[] key);
    /// <summary>
    /// Null when the blob does not open with the key.
    /// </summary>
    BrainDocument? Decrypt(byte[] blob, byte[] key);
}
