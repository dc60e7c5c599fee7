using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Reader;

/// <summary>
/// Snapshot of the open message's state that decides which mail operation each toolbar command maps
/// to, or whether it is dropped.
/// </summary>
public sealed class ReaderCommandContext
{
    public bool HasMailItem { get; init; }
    public bool IsDraft { get; init; }
    public bool IsRead { get; init; }
    public bool IsFlagged { get; init; }
    public SpecialFolderType FolderType { get; init; }
    public bool HasMimeMessage { get; init; }
    public bool CanExportPdf { get; init; }
    public bool CanPrint { get; init; }
}
