/*
 * State of one migration step: pending, running, awaiting user, completed or failed.
 */
namespace Seldevex.Core.Domain.Models.Migration;

public enum MigrationStepStatus
{
    Pending,
    Running,
    AwaitingUser,
    Completed,
    Failed
}
