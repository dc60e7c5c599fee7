using MimeKit;
using Seldevex.Core.Domain.Entities.Mail;
using Seldevex.Core.Domain.Models.Launch;

namespace Seldevex.Services.Models.MailItem;

public enum DraftCreationReason
{
    Empty,
    Reply,
    ReplyAll,
    Forward
}

/// <summary>
/// What a new draft starts from: nothing, a mailto: link, or a message it answers or forwards.
/// </summary>
public sealed class DraftCreationOptions
{
    public DraftCreationReason Reason { get; init; }

    public MailToUri MailToUri { get; init; }

    public ReferencedMessage ReferencedMessage { get; init; }

    public string InitialBodyText { get; init; } = string.Empty;
}

/// <summary>
/// The message a reply or forward is made from.
/// </summary>
public sealed class ReferencedMessage
{
    public MimeMessage MimeMessage { get; init; }

    public MailCopy MailCopy { get; init; }
}
