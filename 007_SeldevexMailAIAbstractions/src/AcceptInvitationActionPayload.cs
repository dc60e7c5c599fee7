namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Payload for <c>accept_invitation</c>; carries no agent-supplied fields because the
/// underlying mail item id is populated by the mail agent from the prepared briefing,
/// not the model.
/// </summary>
public sealed record AcceptInvitationActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>decline_invitation</c>; mirrors <see cref="AcceptInvitationActionPayload"/>.
/// </summary>
public sealed record DeclineInvitationActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>respond_tentative</c>; mirrors <see cref="AcceptInvitationActionPayload"/>.
/// </summary>
public sealed record RespondTentativeActionPayload : BriefingActionPayload;
