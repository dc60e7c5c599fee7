namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Payload for <c>approve</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record ApproveActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>reject</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record RejectActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>sign</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record SignActionPayload : BriefingActionPayload;

/// <summary>
/// Payload for <c>submit</c>; mirrors <see cref="NoActionPayload"/>.
/// </summary>
public sealed record SubmitActionPayload : BriefingActionPayload;
