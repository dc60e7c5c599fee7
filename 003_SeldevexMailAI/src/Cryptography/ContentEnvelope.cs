using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.Cryptography;

internal static class ContentEnvelopeAuthenticatedData
{
    /// <summary>
    /// Encryptor and decryptor must build these bytes identically, or the tag check fails; any
    /// change to the field order, separator or formats breaks existing envelopes.
    /// </summary>
    public static byte[] Create(int protocolVersion, string keyId, Guid requestId, DateTimeOffset issuedAtUtc, ContentEnvelopeContext context)
        => Encoding.UTF8.GetBytes(string.Join(
            '\n',
            protocolVersion.ToString(CultureInfo.InvariantCulture),
            keyId,
            requestId.ToString("D"),
            context.SeldevexUserId.ToString("D"),
            context.MailboxId.ToString("D"),
            issuedAtUtc.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
            context.Route));
}

public static class ContentEnvelopeBinaryCodec
{
    private static ReadOnlySpan<byte> Magic => "WIE2"u8;
    /// <summary>
    /// The fixed header is magic 4 + version 1 + key id length 2 + request id 16 + timestamp 8 +
    /// wrapped key length 2 + ciphertext length 4 = 37 bytes.
    /// </summary>
    private const int FixedHeaderSize = 37;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int MaximumKeyIdBytes = 128;
    private const int MaximumWrappedKeyBytes = 1024;

    public static byte[] Encode(EncryptedContentEnvelope envelope)
    {
        ArgumentNullException.ThrowIfNull(envelope);
        Validate(envelope);

        var keyIdBytes = Encoding.UTF8.GetBytes(envelope.KeyId);
        // For example a 20-byte key id, a 384-byte wrapped key and 100 bytes of ciphertext give
        // 37+20+384+12+16+100 = 569 bytes.
        var output = new byte[FixedHeaderSize + keyIdBytes.Length + envelope.WrappedKey.Length + NonceSize + TagSize + envelope.Ciphertext.Length];
        var offset = 0;
        Magic.CopyTo(output);
        offset += Magic.Length;
        // The checked casts throw OverflowException instead of silently truncating a value that
        // does not fit its field.
        output[offset++] = checked((byte)envelope.ProtocolVersion);
        BinaryPrimitives.WriteUInt16LittleEndian(output.AsSpan(offset), checked((ushort)keyIdBytes.Length));
        offset += 2;
        // A Guid is 16 bytes, the same length as TagSize, which is why that constant sizes this
        // slice.
        envelope.RequestId.TryWriteBytes(output.AsSpan(offset, TagSize));
        offset += TagSize;
        BinaryPrimitives.WriteInt64LittleEndian(output.AsSpan(offset), envelope.IssuedAtUtc.ToUnixTimeMilliseconds());
        offset += 8;
        BinaryPrimitives.WriteUInt16LittleEndian(output.AsSpan(offset), checked((ushort)envelope.WrappedKey.Length));
        offset += 2;
        BinaryPrimitives.WriteInt32LittleEndian(output.AsSpan(offset), envelope.Ciphertext.Length);
        offset += 4;
        keyIdBytes.CopyTo(output, offset);
        offset += keyIdBytes.Length;
        envelope.WrappedKey.CopyTo(output, offset);
        offset += envelope.WrappedKey.Length;
        envelope.Nonce.CopyTo(output, offset);
        offset += NonceSize;
        envelope.Tag.CopyTo(output, offset);
        offset += TagSize;
        envelope.Ciphertext.CopyTo(output, offset);
        return output;
    }

    public static EncryptedContentEnvelope Decode(ReadOnlySpan<byte> payload, int maximumCiphertextBytes)
    {
        if (maximumCiphertextBytes < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumCiphertextBytes));
        }
        // The fixed header, nonce and tag are the least that can be read before the header lengths
        // are checked.
        if (payload.Length < FixedHeaderSize + NonceSize + TagSize || !payload[..Magic.Length].SequenceEqual(Magic))
        {
            throw new FormatException("The content envelope header is invalid.");
        }

        var offset = Magic.Length;
        var protocol = payload[offset++];
        // Only protocol 2 is accepted, the same version that Validate requires when encoding.
        if (protocol != 2)
        {
            throw new FormatException("The content envelope protocol is not supported.");
        }
        var keyIdLength = BinaryPrimitives.ReadUInt16LittleEndian(payload[offset..]);
        offset += 2;
        var requestId = new Guid(payload.Slice(offset, TagSize));
        offset += TagSize;
        var issuedAtMilliseconds = BinaryPrimitives.ReadInt64LittleEndian(payload[offset..]);
        offset += 8;
        var wrappedKeyLength = BinaryPrimitives.ReadUInt16LittleEndian(payload[offset..]);
        offset += 2;
        var ciphertextLength = BinaryPrimitives.ReadInt32LittleEndian(payload[offset..]);
        offset += 4;
        // Lengths are range-checked before they are used to slice, so an oversized or negative
        // header value never reaches an allocation.
        if (keyIdLength is > MaximumKeyIdBytes or 0 ||
            wrappedKeyLength is > MaximumWrappedKeyBytes or 0 ||
            ciphertextLength < 0 ||
            ciphertextLength > maximumCiphertextBytes)
        {
            throw new FormatException("The content envelope lengths are invalid.");
        }
        // The payload must match exactly, so trailing bytes are rejected as well as missing ones.
        var expectedLength = checked(offset + keyIdLength + wrappedKeyLength + NonceSize + TagSize + ciphertextLength);
        if (payload.Length != expectedLength)
        {
            throw new FormatException("The content envelope length does not match its header.");
        }

        var keyId = Encoding.UTF8.GetString(payload.Slice(offset, keyIdLength));
        offset += keyIdLength;
        var wrappedKey = payload.Slice(offset, wrappedKeyLength).ToArray();
        offset += wrappedKeyLength;
        var nonce = payload.Slice(offset, NonceSize).ToArray();
        offset += NonceSize;
        var tag = payload.Slice(offset, TagSize).ToArray();
        offset += TagSize;
        var ciphertext = payload.Slice(offset, ciphertextLength).ToArray();
        DateTimeOffset issuedAtUtc;
        try
        {
            // Out-of-range millisecond values are reported as a format error, like every other
            // kind of malformed input.
            issuedAtUtc = DateTimeOffset.FromUnixTimeMilliseconds(issuedAtMilliseconds);
        }
        catch (ArgumentOutOfRangeException exception)
        {
            throw new FormatException("The content envelope timestamp is invalid.", exception);
        }
        return new EncryptedContentEnvelope
        {
            ProtocolVersion = protocol,
            KeyId = keyId,
            RequestId = requestId,
            IssuedAtUtc = issuedAtUtc,
            WrappedKey = wrappedKey,
            Nonce = nonce,
            Tag = tag,
            Ciphertext = ciphertext
        };
    }

    private static void Validate(EncryptedContentEnvelope envelope)
    {
        if (envelope.ProtocolVersion != 2 ||
            Encoding.UTF8.GetByteCount(envelope.KeyId) is > MaximumKeyIdBytes or 0 ||
            envelope.WrappedKey.Length is > MaximumWrappedKeyBytes or 0 ||
            envelope.Nonce.Length != NonceSize ||
            envelope.Tag.Length != TagSize)
        {
            throw new ArgumentException("The content envelope is invalid.", nameof(envelope));
        }
    }
}

/// <summary>Decrypts a v2 envelope using PEM-encoded RSA private keys looked up by key id.</summary>
public sealed class PemContentEnvelopeDecryptor(IReadOnlyDictionary<string, string> privateKeysById) : IContentEnvelopeDecryptor
{
    private const int ContentKeySize = 32;
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public byte[] Decrypt(EncryptedContentEnvelope envelope, ContentEnvelopeContext context)
    {
        // The protocol and key id are checked first, so an unknown key fails before any RSA work
        // is done.
        if (envelope.ProtocolVersion != 2 ||
            !privateKeysById.TryGetValue(envelope.KeyId, out var privateKeyPem))
        {
            throw new CryptographicException("The content-envelope key or protocol is not supported.");
        }
        var wrappedKey = envelope.WrappedKey;
        var nonce = envelope.Nonce;
        var ciphertext = envelope.Ciphertext;
        var tag = envelope.Tag;
        if (nonce.Length != NonceSize || tag.Length != TagSize)
        {
            throw new CryptographicException("The content envelope has invalid AES parameters.");
        }

        using var rsa = RSA.Create();
        rsa.ImportFromPem(privateKeyPem.AsSpan());
        // OAEP with SHA-256 must match the padding the encryptor uses to wrap the key.
        var contentKey = rsa.Decrypt(wrappedKey, RSAEncryptionPadding.OaepSHA256);
        // The content key must be 32 bytes, so AES-256 is the only key size used.
        if (contentKey.Length != ContentKeySize)
        {
            CryptographicOperations.ZeroMemory(contentKey);
            throw new CryptographicException("The content envelope has an invalid content key.");
        }

        var plaintext = new byte[ciphertext.Length];
        // The context passed in has to equal the one given at encryption, or authentication fails.
        var authenticatedData = ContentEnvelopeAuthenticatedData.Create(envelope.ProtocolVersion, envelope.KeyId, envelope.RequestId, envelope.IssuedAtUtc, context);
        try
        {
            using var aes = new AesGcm(contentKey, TagSize);
            aes.Decrypt(nonce, ciphertext, tag, plaintext, authenticatedData);
            return plaintext;
        }
        catch
        {
            CryptographicOperations.ZeroMemory(plaintext);
            throw;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(contentKey);
            CryptographicOperations.ZeroMemory(authenticatedData);
        }
    }
}

/// <summary>Encrypts a prepared payload for the given public key.</summary>
public sealed class PemContentEnvelopeEncryptor(ContentEncryptionPublicKey key) : IContentEnvelopeEncryptor
{
    private const int ContentKeySize = 32;
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public EncryptedContentEnvelope Encrypt(ReadOnlySpan<byte> plaintext, ContentEnvelopeContext context, Guid requestId, DateTimeOffset issuedAtUtc)
    {
        var contentKey = RandomNumberGenerator.GetBytes(ContentKeySize);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var ciphertext = new byte[plaintext.Length];
        var tag = new byte[TagSize];
        // The time is truncated to milliseconds so that it matches the value Decode rebuilds from
        // the binary field; otherwise the authenticated data would differ.
        var normalizedIssuedAtUtc = DateTimeOffset.FromUnixTimeMilliseconds(issuedAtUtc.ToUnixTimeMilliseconds());
        // The version is fixed at 2 here, but ProtocolVersion is not set in the object initializer
        // below.
        var authenticatedData = ContentEnvelopeAuthenticatedData.Create(2, key.KeyId, requestId, normalizedIssuedAtUtc, context);
        try
        {
            using (var aes = new AesGcm(contentKey, TagSize))
            {
                aes.Encrypt(nonce, plaintext, ciphertext, tag, authenticatedData);
            }

            using var rsa = RSA.Create();
            rsa.ImportFromPem(key.PublicKeyPem.AsSpan());
            var wrappedKey = rsa.Encrypt(contentKey, RSAEncryptionPadding.OaepSHA256);
            return new EncryptedContentEnvelope
            {
                KeyId = key.KeyId,
                RequestId = requestId,
                IssuedAtUtc = normalizedIssuedAtUtc,
                WrappedKey = wrappedKey,
                Nonce = nonce,
                Ciphertext = ciphertext,
                Tag = tag
            };
        }
        finally
        {
            CryptographicOperations.ZeroMemory(contentKey);
            CryptographicOperations.ZeroMemory(authenticatedData);
        }
    }
}
