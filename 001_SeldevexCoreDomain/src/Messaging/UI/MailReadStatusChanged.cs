namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// Unlike its neighbours, this record does not derive from UIMessageBase.
/// </summary>
public record MailReadStatusChanged(Guid UniqueId);
