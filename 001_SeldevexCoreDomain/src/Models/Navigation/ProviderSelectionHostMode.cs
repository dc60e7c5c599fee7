/*
 * Whether provider selection is hosted in the wizard or in the settings add-account flow.
 */
namespace Seldevex.Core.Domain.Models.Navigation;

public enum ProviderSelectionHostMode
{
    Wizard,
    SettingsAddAccount
}
