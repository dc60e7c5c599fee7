namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Opaque encrypted blob used to move body content between the client and a Host P2 service.
/// </summary>
public sealed class EncryptedContentEnvelope
{
    /// <summary>
    /// Defaulted into ProtocolVersion, so a sender that never sets it stamps version 2.
    /// </summary>
    public const int CurrentProtocolVersion = 2;

    public int ProtocolVersion { get; init; } = CurrentProtocolVersion;
    public required string KeyId { get; init; }
    public required Guid RequestId { get; init; }
    public required DateTimeOffset IssuedAtUtc { get; init; }
    /// <summary>
    /// All four byte arrays are required, so an envelope cannot be built without wrapped key,
    /// nonce, ciphertext and tag.
    /// </summary>
    public required byte[] WrappedKey { get; init; }
    public required byte[] Nonce { get; init; }
    public required byte[] Ciphertext { get; init; }
    public required byte[] Tag { get; init; }
}
