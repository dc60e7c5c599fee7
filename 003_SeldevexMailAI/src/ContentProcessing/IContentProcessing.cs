using System;
using System.Collections.Generic;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.ContentProcessing;

public interface IKeyedIdentifierGenerator
{
    /// <summary>
    /// Each key is scoped by user and mailbox, so identical provider IDs in different mailboxes
    /// yield distinct keys.
    /// </summary>
    string MessageKey(Guid seldevexUserId, Guid mailboxId, string providerMessageId);
    string FolderKey(Guid seldevexUserId, Guid mailboxId, string providerFolderId);
    string SenderAddressKey(Guid seldevexUserId, Guid mailboxId, string address);
    string SenderDomainKey(Guid seldevexUserId, Guid mailboxId, string domain);
}

public interface IMailContentProcessor
{
    PreparedMailContent Prepare(
        IReadOnlyList<MailAddress> from,
        string? subject,
        MailBodyContent body,
        MailContentProfile profile);
}

public interface IVisibleTextExtractor
{
    /// <summary>
    /// The input is expected to be HTML that is already cleaned.
    /// </summary>
    string Extract(string sanitizedHtml);
}

public interface IMailContentProjector
{
    MailContentProjectionResult Project(
        string? html,
        MailContentProjectionProfile profile,
        int maxInputCharacters = 1000000);
}
