namespace Seldevex.Core.Domain.Enums;

/// <summary>
/// Sender classes that MailSenderClassifier gives; the values mirror the assistant's SenderKind
/// (All stands for its Any), so the two convert by name.
/// </summary>
public enum MailSenderKind
{
    All,
    Person,
    Service,
    Newsletter
}
