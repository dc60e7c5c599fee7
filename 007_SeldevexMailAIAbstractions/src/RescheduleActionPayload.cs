namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Payload for <c>reschedule</c>; mirrors <see cref="AcceptInvitationActionPayload"/>
/// because the underlying mail item id is populated by the mail agent from the prepared
/// briefing, not the model.
/// </summary>
public sealed record RescheduleActionPayload : BriefingActionPayload;
