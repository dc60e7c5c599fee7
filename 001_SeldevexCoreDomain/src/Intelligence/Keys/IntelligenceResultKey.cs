using System;
using System.Security.Cryptography;

namespace Seldevex.Core.Domain.Intelligence.Keys;

/// <summary>
/// A per-account key descriptor for decrypting smart-action results.
/// Only the public half is held by this type.
/// </summary>
/// <param name="KeyId">Stable identifier of the key.</param>
/// <param name="SeldevexUserId">Owning Seldevex account.</param>
/// <param name="PublicKeyPem">Public key in PEM format.</param>
/// <param name="CreatedUtc">UTC creation timestamp; useful for diagnostics.</param>
public sealed record IntelligenceResultKey(string KeyId, Guid SeldevexUserId, string? PublicKeyPem, DateTime CreatedUtc);

/// <summary>
/// Thrown when a result key can no longer be used.
/// </summary>
public sealed class IntelligenceResultKeyLostException : Exception
{
    /// <summary>The keyId that was rejected.</summary>
    public string KeyId { get; }
}
