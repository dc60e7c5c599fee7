/*
 * Bit flags naming changed fields of a MailCopy; IsRead|IsFlagged equals 3.
 */
namespace Seldevex.Core.Domain.Enums;

[Flags]
public enum MailCopyChangeFlags
{
    None = 0,
    IsRead = 1,
    IsFlagged = 2,
}
