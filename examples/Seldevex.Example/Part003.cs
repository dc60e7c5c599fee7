/*
 * Turns an HTML mail into the text the assistant gets, then proves an encrypted round trip of that
 * text. The processor makes canonical text and a SHA-256 hash from the sender, subject and
 * sanitized body. That text is encrypted under a freshly generated key pair with an envelope
 * context and packed into bytes by the binary codec. It is unpacked and decrypted with the private
 * key found by key id, and compared with the original. Last, it prints an IMAP remote id, a
 * serialized Ready frame and two action-catalog lookups.
 */
using System.Text;
using System.Text.Json;
using Seldevex.Mail.AI.Abstractions;
using Seldevex.Mail.AI.ContentProcessing;
using Seldevex.Mail.AI.Cryptography;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Example;

/// <summary>Parts 003, 007 and 010: mail text for the AI, an encrypted envelope, an assistant frame.</summary>
internal static class Part003
{
    public static void Run()
    {
        Console.WriteLine("== 003 Seldevex.Mail.AI / 007 Abstractions / 010 Api.Contracts");

        // The script element and the gmail_quote block with the earlier reply are here so the
        // printed canonical text shows what preparation keeps of them.
        const string html = "<p>Hi Anna,</p><p>the <b>invoice</b> is due on Friday: https://pay.example/i/7</p>" +
                            "<script>track()</script><div class=\"gmail_quote\"><p>Bob wrote:</p><p>earlier mail</p></div>";
        var processor = new MailContentProcessor(new HtmlContentSanitizer());
        var prepared = processor.Prepare([new MailAddress("bob@example.com", "Bob")], "Invoice",
            new MailBodyContent(MailBodyFormat.Html, html), MailContentProfile.Default);
        // Newlines become " | " so the whole prepared text prints on one line.
        Console.WriteLine("Prepared text: " + prepared.CanonicalText.Replace("\n", " | "));
        Console.WriteLine("SHA-256:       " + prepared.ContentHash);

        using var keys = ContentEncryptionKeyPair.Generate(keySizeInBits: 2048);
        var context = new ContentEnvelopeContext(Guid.NewGuid(), Guid.NewGuid(), "summarize");
        var wire = ContentEnvelopeBinaryCodec.Encode(new PemContentEnvelopeEncryptor(keys.PublicKey)
            .Encrypt(Encoding.UTF8.GetBytes(prepared.CanonicalText), context, Guid.NewGuid(), DateTimeOffset.UtcNow));
        // The dictionary maps each key id to its private key in PEM, keyed by keys.KeyId. Decrypt
        // gets the same context object that Encrypt got. The 1 << 20 passed to Decode is
        // 1,048,576.
        var plain = new PemContentEnvelopeDecryptor(new Dictionary<string, string> { [keys.KeyId] = keys.ExportPrivateKeyPem() })
            .Decrypt(ContentEnvelopeBinaryCodec.Decode(wire, 1 << 20), context);
        Console.WriteLine($"Envelope:      key {keys.KeyId}, {wire.Length} bytes, decrypts to the same text: {Encoding.UTF8.GetString(plain) == prepared.CanonicalText}");

        Console.WriteLine("Remote id:     " + RemoteMessageId.ForImap("INBOX", 7, 42));
        Console.WriteLine("Ready frame:   " + JsonSerializer.Serialize(AssistantServerFrame.Ready(TranscriptionMode.Streaming), AssistantJsonContext.Default.AssistantServerFrame));
        Console.WriteLine("Is a find:     SearchMail " + AssistantActionCatalog.IsFind("SearchMail") + ", Archive " + AssistantActionCatalog.IsFind("Archive"));
    }
}
