/*
 * Exercises the content-envelope pipeline end to end. A generated key pair encrypts content for a
 * context, the binary codec turns the envelope into bytes and back, and a decryptor that looks up
 * private keys by key id recovers the content. The second test checks that the codec refuses
 * truncated, mislabelled or oversized input, and that key generation refuses small key sizes.
 */
using System.Security.Cryptography;
using System.Text;
using Seldevex.Mail.AI.Abstractions;
using Seldevex.Mail.AI.Cryptography;

namespace Seldevex.Mail.AI.Tests;

public class EnvelopeTests
{
    /// <summary>
    /// Both tests share this context; decryption needs an equal context, since changing only its
    /// route makes it fail.
    /// </summary>
    private static readonly ContentEnvelopeContext Context = new(Guid.NewGuid(), Guid.NewGuid(), "summarize");

    [Fact]
    public void Encrypt_encode_decode_decrypt_round_trip_and_wrong_key_fails()
    {
        // The key id's prefix carries the year and month of the given creation time, and
        // IsKeyIdFor checks an id against a public key.
        using var pair = ContentEncryptionKeyPair.Generate(new DateTimeOffset(2026, 12, 5, 0, 0, 0, TimeSpan.Zero), 2048);
        using var other = ContentEncryptionKeyPair.Generate(keySizeInBits: 2048);
        Assert.StartsWith("dev-202612-", pair.KeyId);
        Assert.True(ContentEncryptionKeyPair.IsKeyIdFor(pair.KeyId, pair.PublicKeyPem));
        Assert.False(ContentEncryptionKeyPair.IsKeyIdFor(pair.KeyId, other.PublicKeyPem));
        Assert.False(ContentEncryptionKeyPair.IsKeyIdFor("key-1", pair.PublicKeyPem));

        var envelope = new PemContentEnvelopeEncryptor(pair.PublicKey)
            .Encrypt(Encoding.UTF8.GetBytes("From: a\nBody: hi"), Context, Guid.NewGuid(), DateTimeOffset.UtcNow);
        var bytes = ContentEnvelopeBinaryCodec.Encode(envelope);
        // The encoded bytes open with a four-character ASCII tag, which Decode checks.
        Assert.Equal("WIE2", Encoding.ASCII.GetString(bytes, 0, 4));

        // The second argument caps the accepted size; the second test shows that 99 is too small
        // for an envelope of 100 content bytes.
        var decoded = ContentEnvelopeBinaryCodec.Decode(bytes, 1024);
        // Decryptors take a map from key id to private key PEM, and the envelope's key id selects
        // the entry.
        var plain = new PemContentEnvelopeDecryptor(new Dictionary<string, string> { [pair.KeyId] = pair.ExportPrivateKeyPem() }).Decrypt(decoded, Context);
        Assert.Equal("From: a\nBody: hi", Encoding.UTF8.GetString(plain));

        var wrongKey = new PemContentEnvelopeDecryptor(new Dictionary<string, string> { [pair.KeyId] = other.ExportPrivateKeyPem() });
        // A foreign private key under the right id, an empty map, and the right key with a
        // different route all end in a CryptographicException rather than a wrong result.
        Assert.ThrowsAny<CryptographicException>(() => wrongKey.Decrypt(decoded, Context));
        var unknownKey = new PemContentEnvelopeDecryptor(new Dictionary<string, string>());
        Assert.ThrowsAny<CryptographicException>(() => unknownKey.Decrypt(decoded, Context));
        var rightKey = new PemContentEnvelopeDecryptor(new Dictionary<string, string> { [pair.KeyId] = pair.ExportPrivateKeyPem() });
        Assert.ThrowsAny<CryptographicException>(() => rightKey.Decrypt(decoded, Context with { Route = "translate" }));
    }

    [Fact]
    public void Decode_rejects_damaged_or_oversized_payloads()
    {
        using var pair = ContentEncryptionKeyPair.Generate(keySizeInBits: 2048);
        var bytes = ContentEnvelopeBinaryCodec.Encode(new PemContentEnvelopeEncryptor(pair.PublicKey)
            .Encrypt(new byte[100], Context, Guid.NewGuid(), DateTimeOffset.UtcNow));

        // Dropping the last byte must fail as a format error.
        Assert.Throws<FormatException>(() => ContentEnvelopeBinaryCodec.Decode(bytes[..^1], 1024));
        var badMagic = (byte[])bytes.Clone();
        badMagic[0] = (byte)'X';
        Assert.Throws<FormatException>(() => ContentEnvelopeBinaryCodec.Decode(badMagic, 1024));
        Assert.Throws<FormatException>(() => ContentEnvelopeBinaryCodec.Decode(bytes, 99));
        // 2048 bits is accepted above, while 1024 is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => ContentEncryptionKeyPair.Generate(keySizeInBits: 1024));
    }
}
