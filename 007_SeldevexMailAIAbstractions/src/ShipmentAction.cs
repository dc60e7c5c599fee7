namespace Seldevex.Mail.AI.Abstractions;

/// <summary>A shipping or order-tracking action extracted from a mail body.</summary>
public sealed record ShipmentAction(string Evidence, string? Carrier, string? TrackingNumber, string? TrackingUrl, DateOnly? ExpectedDelivery) : MailSmartAction(Evidence);
