namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Payload for <c>no_action</c>; carries no agent-supplied fields because the underlying
/// mail item id is populated by the mail agent from the prepared briefing, not the model.
/// </summary>
public sealed record NoActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>review</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record ReviewActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>reply</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record ReplyActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>follow_up</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record FollowUpActionPayload : BriefingActionPayload;
