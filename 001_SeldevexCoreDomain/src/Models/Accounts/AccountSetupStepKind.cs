namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// A stage of adding an account. A single step does not have to fit everything it
/// authenticates under one of these: the one or two a step surfaces to the user are.
/// </summary>
public enum AccountSetupStepKind
{
    /// <summary>
    /// Authenticating is zero, so an uninitialised step kind reads as Authenticating rather than
    /// none.
    /// </summary>
    Authenticating,
    TestingMailAuth,
    DiscoveringCalDav,
    TestingCalendarAuth,
    SavingAccount,
    FetchingProfile,
    SyncingFolders,
    SyncingCategories,
    SyncingAliases,
    FetchingCalendarMetadata,
    Finalizing
}
