/*
 * Declares address and body records and builds provider-prefixed remote message ids of the form
 * provider:v1:payload. The payload is the source id's UTF-8 bytes encoded as unpadded base64url.
 */
using System;

namespace Seldevex.Mail.AI.Abstractions;

public sealed record MailAddress(string Address, string? DisplayName = null);
public sealed record MailBodyContent(MailBodyFormat Format, string Content);

public static class RemoteMessageId
{
    public static string ForOutlook(string immutableGraphId) => Provider("outlook", immutableGraphId);
    public static string ForGmail(string gmailId) => Provider("gmail", gmailId);

    /// <summary>
    /// IMAP ids keep UIDVALIDITY and UID as plain decimals, and only the folder id is encoded.
    /// </summary>
    public static string ForImap(string remoteFolderId, uint uidValidity, uint uid)
        => $"imap:v1:{Base64Url(remoteFolderId)}:{uidValidity}:{uid}";

    private static string Provider(string provider, string id)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(id);
        return provider + ":v1:" + Base64Url(id);
    }

    /// <summary>
    /// For "ab", the base64 "YWI=" becomes "YWI" once the padding is dropped, and any + or / would
    /// become - or _.
    /// </summary>
    private static string Base64Url(string value)
        => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value))
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
}
