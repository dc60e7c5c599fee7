namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Where the server information a step found came from. Says nothing about whether the
/// request succeeded, which travels separately as an AccountSetupStepResult.
/// </summary>
public enum ImapSetupSource
{
    /// <summary>
    /// None, the zero default, means no server information came from anywhere.
    /// </summary>
    None,
    Catalog,
    DiscoveryCatalog,
    Discovery
}
