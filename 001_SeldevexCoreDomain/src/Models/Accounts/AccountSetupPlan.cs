using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Models.Accounts;

/// <summary>
/// Account and token produced by a native sign-in, kept together until the account is saved.
/// </summary>
public sealed record NativeSignInResult(
    Seldevex.Core.Domain.Entities.Shared.MailAccount TransientAccount,
    Seldevex.Core.Domain.Models.Authentication.TokenInformationEx TokenInformation);

/// <summary>
/// Everything the setup flow collected. Only the section that matches Kind is expected to be
/// filled.
/// </summary>
public sealed class AccountSetupPlan
{
    public AccountSetupKind Kind { get; init; }
    public MailProviderType ProviderType { get; init; }
    public SpecialImapProvider SpecialImapProvider { get; init; }
    public string ProviderName { get; init; } = string.Empty;
    public string? AccountName { get; init; }
    public string? AccountColorHex { get; init; }
    public InitialSynchronizationRange InitialSynchronizationRange { get; init; }
    /// <summary>
    /// Mail defaults on, while calendar, contacts and tasks default off.
    /// </summary>
    public bool IsMailAccessEnabled { get; init; } = true;
    public bool IsCalendarAccessEnabled { get; init; }
    public bool IsContactAccessEnabled { get; init; }
    public bool IsTaskAccessEnabled { get; init; }
    /// <summary>
    /// False only when all four toggles are off, which leaves the plan with nothing to set up.
    /// </summary>
    public bool HasAnyCapability => IsMailAccessEnabled || IsCalendarAccessEnabled || IsContactAccessEnabled || IsTaskAccessEnabled;
    /// <summary>
    /// Integration sources default to Local until a provider source is chosen.
    /// </summary>
    public AccountIntegrationSource CalendarIntegrationSource { get; init; } = AccountIntegrationSource.Local;
    public AccountIntegrationSource ContactIntegrationSource { get; init; } = AccountIntegrationSource.Local;
    public AccountIntegrationSource TaskIntegrationSource { get; init; } = AccountIntegrationSource.Local;

    public string? EmailAddress { get; init; }
    public NativeSignInResult? NativeSignIn { get; init; }

    public AccountCreationDialogResult? SpecialImap { get; init; }

    public string? DisplayName { get; init; }
    public ImapAccountSetupData? Imap { get; init; }
    public ExchangeAccountSetupData? Exchange { get; init; }
    public ImapCalendarSupportMode CalendarSupportMode { get; init; }
}
