using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Seldevex.Mail.AI.Cryptography;

public sealed partial class ContentEncryptionKeyPair : IDisposable
{
    public const int DefaultKeySizeInBits = 3072;
    public const int MinimumKeySizeInBits = 2048;

    public string KeyId { get; }

    public string PublicKeyPem { get; }

    public byte[] PrivateKeyPkcs8 { get; }

    public ContentEncryptionPublicKey PublicKey => new(KeyId, PublicKeyPem);

    private ContentEncryptionKeyPair(string keyId, string publicKeyPem, byte[] privateKeyPkcs8)
    {
        KeyId = keyId;
        PublicKeyPem = publicKeyPem;
        PrivateKeyPkcs8 = privateKeyPkcs8;
    }

    /// <summary>
    /// Throws when keySizeInBits is below 2048; the month in the key id is taken from createdUtc,
    /// or from the current UTC time.
    /// </summary>
    public static ContentEncryptionKeyPair Generate(DateTimeOffset? createdUtc = null, int keySizeInBits = DefaultKeySizeInBits)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(keySizeInBits, MinimumKeySizeInBits);

        using var rsa = RSA.Create(keySizeInBits);
        var publicKeyInfo = rsa.ExportSubjectPublicKeyInfo();
        var date = createdUtc ?? DateTimeOffset.UtcNow;
        var publicKeyPem = PemEncoding.WriteString("PUBLIC KEY", publicKeyInfo);
        var keyId = DeriveKeyId(publicKeyInfo, date);
        return new ContentEncryptionKeyPair(keyId, publicKeyPem, rsa.ExportPkcs8PrivateKey());
    }

    /// <summary>
    /// The key id carries the UTC month of creation and the leading 32 bits of the SHA-256 of the public key info.
    /// </summary>
    public static string DeriveKeyId(ReadOnlySpan<byte> subjectPublicKeyInfo, DateTimeOffset createdUtc)
        => string.Create(CultureInfo.InvariantCulture, $"dev-{createdUtc.UtcDateTime:yyyyMM}-{Fingerprint(subjectPublicKeyInfo)}");

    /// <summary>
    /// Returns false for a malformed id or a PEM that cannot be imported, but throws on null
    /// arguments.
    /// </summary>
    public static bool IsKeyIdFor(string keyId, string publicKeyPem)
    {
        ArgumentNullException.ThrowIfNull(keyId);
        ArgumentNullException.ThrowIfNull(publicKeyPem);

        // The month part of the id is not checked against anything; only the fingerprint must
        // match.
        var match = KeyIdPattern().Match(keyId);
        if (!match.Success)
        {
            return false;
        }

        using var rsa = RSA.Create();
        try
        {
            rsa.ImportFromPem(publicKeyPem.AsSpan());
        }
        catch (ArgumentException)
        {
            return false;
        }
        catch (CryptographicException)
        {
            return false;
        }

        // Ordinal comparison works because both sides are lowercase hex, 8 characters long.
        return string.Equals(match.Groups["fingerprint"].Value, Fingerprint(rsa.ExportSubjectPublicKeyInfo()), StringComparison.Ordinal);
    }

    public string ExportPrivateKeyPem()
        => PemEncoding.WriteString("PRIVATE KEY", PrivateKeyPkcs8);

    /// <summary>
    /// Zeroes the private key bytes in place, so PrivateKeyPkcs8 and ExportPrivateKeyPem give only
    /// zeros after disposal.
    /// </summary>
    public void Dispose()
        => CryptographicOperations.ZeroMemory(PrivateKeyPkcs8);

    /// <summary>
    /// Keeps 8 hex characters, which is the first 4 bytes of the SHA-256 hash.
    /// </summary>
    private static string Fingerprint(ReadOnlySpan<byte> subjectPublicKeyInfo)
        => Convert.ToHexStringLower(SHA256.HashData(subjectPublicKeyInfo)).Substring(0, 8);

    [GeneratedRegex("^dev-[0-9]{6}-(?<fingerprint>[0-9a-f]{8})$", RegexOptions.CultureInvariant)]
    private static partial Regex KeyIdPattern();
}

public sealed record ContentEncryptionPublicKey(string KeyId, string PublicKeyPem);
