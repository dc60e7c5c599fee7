using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Messaging.UI;

/// <summary>
/// A null IsRead or IsFlagged means that state was not changed.
/// </summary>
public sealed record MailStateChange(
    Guid UniqueId,
    bool? IsRead = null,
    bool? IsFlagged = null)
{
    /// <summary>
    /// Sets a flag for each non-null state; IsRead=false with IsFlagged null gives IsRead only.
    /// </summary>
    public MailCopyChangeFlags ChangedProperties =>
        (IsRead is null ? MailCopyChangeFlags.None : MailCopyChangeFlags.IsRead) |
        (IsFlagged is null ? MailCopyChangeFlags.None : MailCopyChangeFlags.IsFlagged);
}
