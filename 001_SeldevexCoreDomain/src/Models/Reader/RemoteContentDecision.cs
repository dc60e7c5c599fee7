using Seldevex.Core.Domain.Entities.Shared;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Reader;

/// <summary>
/// Result of resolving remote content for one sender: the mode applied, why, and the matching rule
/// if any.
/// </summary>
public sealed record RemoteContentDecision(
    RemoteContentMode EffectiveMode,
    RemoteContentDecisionReason Reason,
    RemoteContentSenderRule Rule,
    string SenderAddress,
    string SenderDomain);
