namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// The same context must be passed to decrypt as was used to encrypt, or the envelope cannot be
/// opened.
/// </summary>
public interface IContentEnvelopeEncryptor
{
    EncryptedContentEnvelope Encrypt(
        ReadOnlySpan<byte> plaintext,
        ContentEnvelopeContext context,
        Guid requestId,
        DateTimeOffset issuedAtUtc);
}

public interface IContentEnvelopeDecryptor
{
    byte[] Decrypt(EncryptedContentEnvelope envelope, ContentEnvelopeContext context);
}
