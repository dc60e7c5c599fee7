/*
 * Outcome of a secure item import: imported, existing item kept, or read-back failed.
 */
namespace Seldevex.Core.Domain.Models.Authentication;

public enum SecureItemImportResult
{
    Imported,
    ExistingItemKept,
    ReadBackFailed
}
