namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// Identifies the messaging surface that must refresh after backend metadata changes.
/// </summary>
public enum IntelligenceMetadataChangeScope
{
    /// <summary>
    /// Only message entries changed; the other two values signal resets.
    /// </summary>
    Messages,
    MailboxReset,
    DatabaseReset
}
