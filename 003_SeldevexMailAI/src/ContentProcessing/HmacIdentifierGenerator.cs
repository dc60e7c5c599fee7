using System;
using System.Security.Cryptography;
using System.Text;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.ContentProcessing;

public sealed class HmacIdentifierGenerator : IKeyedIdentifierGenerator
{
    private readonly byte[] _secret;

    public HmacIdentifierGenerator(ReadOnlyMemory<byte> secret)
    {
        _secret = ValidateSecret(secret);
    }

    public string MessageKey(Guid seldevexUserId, Guid mailboxId, string providerMessageId) => Generate("message", seldevexUserId, mailboxId, providerMessageId);

    public string FolderKey(Guid seldevexUserId, Guid mailboxId, string providerFolderId) => Generate("folder", seldevexUserId, mailboxId, providerFolderId);

    public string SenderAddressKey(Guid seldevexUserId, Guid mailboxId, string address) => Generate("sender-address", seldevexUserId, mailboxId, address.Trim().ToLowerInvariant());

    public string SenderDomainKey(Guid seldevexUserId, Guid mailboxId, string domain) => Generate("sender-domain", seldevexUserId, mailboxId, domain.Trim().TrimStart('@').ToLowerInvariant());

    private string Generate(string purpose, Guid seldevexUserId, Guid mailboxId, string value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(value);
        var message = Encoding.UTF8.GetBytes($"seldevex-ai:v1:{purpose}\n{seldevexUserId:D}\n{mailboxId:D}\n{value}");
        return Convert.ToBase64String(HMACSHA256.HashData(_secret, message)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private static byte[] ValidateSecret(ReadOnlyMemory<byte> secret)
    {
        if (secret.Length < 32) throw new ArgumentException("The identifier HMAC secret must contain at least 256 bits.", nameof(secret));

        return secret.ToArray();
    }
}
