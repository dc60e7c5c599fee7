namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Payload for <c>review_invoice</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record ReviewInvoiceActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>pay</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record PayActionPayload : BriefingActionPayload;
