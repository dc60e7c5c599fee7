namespace Seldevex.Core.Domain.Enums;

/// <summary>
/// Sender classes that MailSenderClassifier gives. Person, Service and Newsletter have twins of the
/// same name in the assistant's SenderKind, and the two convert by name; SenderKind.Any has no twin
/// here, so the converter falls back to the default criteria's All.
/// </summary>
public enum MailSenderKind
{
    All,
    Person,
    Service,
    Newsletter
}
