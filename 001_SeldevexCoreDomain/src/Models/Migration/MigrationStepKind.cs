/*
 * Explicit values 1 to 10 keep each step's number fixed even if members are reordered.
 */
namespace Seldevex.Core.Domain.Models.Migration;

public enum MigrationStepKind
{
    /// <summary>
    /// No member is 0, so default(MigrationStepKind) matches no named step.
    /// </summary>
    CheckExistingData = 1,
    ChooseFeatures = 2,
    PrepareDatabase = 3,
    MigrateAccountsAndSettings = 4,
    MigrateMailAndFiles = 5,
    MigrateCalendars = 6,
    ReconnectAccounts = 7,
    ConfigureFeatures = 8,
    ValidateAndFinalize = 9,
    Completed = 10
}
