/*
 * Defines a versioned size limit for email content passed to enrichment providers. Validate
 * requires a positive version and a byte cap from 1 to 128 KiB. GetUtf8ByteCount measures a
 * from/subject/body text so it can be compared with that cap.
 */
using System;
using System.Text;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>Versioned, bounded projection of email content for enrichment providers.</summary>
public sealed record MailContentProfile(int ContentVersion, int MaxUtf8Bytes)
{
    public const int MaximumContentBytes = 128 * 1024;

    public static MailContentProfile Default { get; } = new(4, MaximumContentBytes);

    public void Validate()
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(ContentVersion);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(MaxUtf8Bytes);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(MaxUtf8Bytes, MaximumContentBytes);
    }

    /// <summary>
    /// The sum is computed as a long so large totals cannot overflow int, and null fields count as
    /// empty.
    /// </summary>
    public static long GetUtf8ByteCount(string? from, string? subject, string? body)
        => (long)Encoding.UTF8.GetByteCount(from ?? string.Empty)
         + Encoding.UTF8.GetByteCount(subject ?? string.Empty)
         + Encoding.UTF8.GetByteCount(body ?? string.Empty)
         + Encoding.UTF8.GetByteCount("From: \nSubject: \nBody: ");
}
