namespace Seldevex.Mail.AI.ContentProcessing;

/// <summary>
/// Canonical text and hash travel together; the secondary constructor builds the canonical text
/// from sender, subject and body.
/// </summary>
public sealed record PreparedMailContent(string From,
                                          string Subject,
                                          string Body,
                                          string CanonicalText,
                                          string ContentHash,
                                          bool WasTruncated)
{
    public string Sender => From;

    /// <summary>
    /// For example sender "a", subject "b", body "c" gives "From: a\nSubject: b\nBody: c".
    /// </summary>
    public PreparedMailContent(string sender, string subject, string body, string contentHash, bool wasTruncated)
        : this(sender, subject, body, $"From: {sender}\nSubject: {subject}\nBody: {body}", contentHash, wasTruncated)
    {
    }
}
