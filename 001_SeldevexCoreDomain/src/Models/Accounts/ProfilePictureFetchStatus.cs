/*
 * Separates a downloaded picture, a confirmed absence and a failed fetch.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public enum ProfilePictureFetchStatus
{
    Downloaded,
    ConfirmedAbsent,
    FetchFailed
}
