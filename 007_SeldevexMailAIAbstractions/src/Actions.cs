namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Every action carries the message Evidence it was drawn from; the subtypes add only the fields
/// that kind of suggestion needs.
/// </summary>
public sealed record OrderAction(
    string Evidence,
    string Merchant,
    string OrderNumber,
    string Total,
    string Currency,
    DateOnly? ReturnBy) : MailSmartAction(Evidence);

public sealed record TaskAction(
    string Evidence,
    string Text,
    DateOnly? DueDate) : MailSmartAction(Evidence);

public sealed record SuggestedReplyAction(
    string Evidence,
    string Text,
    SuggestedReplyIntent Intent) : MailSmartAction(Evidence);

public sealed record FollowUpAction(string Evidence) : MailSmartAction(Evidence);

public sealed record SecurityNoticeAction(
    string Evidence,
    string Service,
    SecurityEventKind Event,
    DateTime? OccurredAt) : MailSmartAction(Evidence);
