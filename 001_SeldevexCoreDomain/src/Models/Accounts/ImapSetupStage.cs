namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// The stage of a plain IMAP/SMTP setup. Fed into AccountSetupProgress.Current as an
/// AccountSetupStepKind when this turns into one (see AccountSetupStepPlan), so this only
/// names the three stages the plain form shows.
/// </summary>
public enum ImapSetupStage
{
    /// <summary>
    /// Same names as three AccountRouteResolveStage members but different numbers: FindingServers
    /// is 0 here, 2 there.
    /// </summary>
    FindingServers,
    CheckingSignIn,
    LookingForSignInPage
}
