/*
 * Overall migration state, including waiting on the user and a skipped outcome.
 */
namespace Seldevex.Core.Domain.Models.Migration;

public enum MigrationStatus
{
    NotRequired,
    Required,
    Running,
    AwaitingUser,
    Failed,
    Completed,
    Skipped
}
