namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Payload for <c>confirm</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record ConfirmActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>complete_task</c>; mirrors <see cref="NoActionPayload"/>. Covers
/// paying-bill, completing-form, and finishing-onboarding-step asks; the model surfaces
/// the user's intent in the card's overview, not in this empty payload.
/// </summary>
public sealed record CompleteTaskActionPayload : BriefingActionPayload;
