namespace Seldevex.Mail.AI.Abstractions;

/// <summary>A bill or invoice payment deadline extracted from a mail body.</summary>
public sealed record PaymentDueAction(string Evidence, string? Payee, string? Amount, string? Currency, DateOnly? DueDate, string? PayUrl) : MailSmartAction(Evidence);
