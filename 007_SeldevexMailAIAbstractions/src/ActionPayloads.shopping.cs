namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Payload for <c>view_order</c>, mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record ViewOrderActionPayload : BriefingActionPayload;
