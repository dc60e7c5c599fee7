/*
 * Records that identify a mail item and describe a failed processing stage for it, with an error
 * code.
 */
using System;

namespace Seldevex.Mail.AI.Abstractions;

public sealed record MailArtifactIdentity(Guid MailboxId, string RemoteMessageId, string ContentHash);

public sealed record MailIntelligenceFailure(
    MailArtifactIdentity Identity,
    MailIntelligenceStage Stage,
    string ErrorCode);
