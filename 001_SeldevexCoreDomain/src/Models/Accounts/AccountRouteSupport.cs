namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Any kind other than None counts as supported; ServiceUri is optional and stays null for the
/// shared instances.
/// </summary>
public sealed record AccountCapabilitySupport(AccountCapabilitySupportKind Kind, System.Uri? ServiceUri = null)
{
    public static AccountCapabilitySupport None { get; } = new(AccountCapabilitySupportKind.None);
    public static AccountCapabilitySupport Provider { get; } = new(AccountCapabilitySupportKind.Provider);
    public bool IsSupported => Kind != AccountCapabilitySupportKind.None;
}

public sealed record AccountRouteSupport(
    AccountCapabilitySupport Mail,
    AccountCapabilitySupport Calendar,
    AccountCapabilitySupport Contacts,
    AccountCapabilitySupport Tasks)
{
    /// <summary>
    /// Shared instances, so callers compare or reuse them without allocating a new support set.
    /// </summary>
    public static AccountRouteSupport None { get; } = new(
        AccountCapabilitySupport.None,
        AccountCapabilitySupport.None,
        AccountCapabilitySupport.None,
        AccountCapabilitySupport.None);

    /// <summary>
    /// Every capability is served by the provider itself.
    /// </summary>
    public static AccountRouteSupport AllProvider { get; } = new(
        AccountCapabilitySupport.Provider,
        AccountCapabilitySupport.Provider,
        AccountCapabilitySupport.Provider,
        AccountCapabilitySupport.Provider);
}
