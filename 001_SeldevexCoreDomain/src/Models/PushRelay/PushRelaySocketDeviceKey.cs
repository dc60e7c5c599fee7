using System;
using System.Security.Cryptography;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Ephemeral app install key used for the relay OneStore socket.
/// The plaintext private key is stored only in ISecureStorageService.
/// </summary>
public sealed record PushRelaySocketDeviceKey(byte[] Pkcs8PrivateKey, string PublicKeySpkiBase64)
{
    /// <summary>
    /// Overrides the record's generated ToString so the PKCS#8 private key bytes never appear in
    /// logs or debug output.
    /// </summary>
    public override string ToString() => $"PushRelaySocketDeviceKey {{ PublicKeySpkiBase64 = {PublicKeySpkiBase64} }}";

    /// <summary>
    /// Lowercase hex of the SHA-256 over the decoded SPKI bytes, always 64 characters; throws
    /// FormatException if the stored Base64 is malformed.
    /// </summary>
    public string PublicKeyFingerprint => Convert.ToHexStringLower(SHA256.HashData(Convert.FromBase64String(PublicKeySpkiBase64)));
}
