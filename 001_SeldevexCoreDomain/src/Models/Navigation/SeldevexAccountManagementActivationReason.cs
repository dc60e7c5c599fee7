namespace Seldevex.Core.Domain.Models.Navigation;

/// <summary>
/// Describes why Seldevex Account Management was opened.
/// </summary>
public enum SeldevexAccountManagementActivationReason
{
    Default,
    /// <summary>
    /// Default is zero; CheckoutCompleted marks opening right after a checkout.
    /// </summary>
    CheckoutCompleted
}
