namespace Seldevex.Mail.AI.Abstractions;

/// <summary>A booking extracted from a mail body.</summary>
public sealed record BookingAction(string Evidence, BookingKind BookingKind, string? Provider, string? ConfirmationCode, string? Reference, DateTime? Start, DateTime? End, string? Location) : MailSmartAction(Evidence);
