namespace Seldevex.Core.Domain.Messaging.Client.Accounts;

/// <summary>
/// Asks the shell to rebuild the account menu; true to reselect the current item afterwards.
/// </summary>
public record AccountsMenuRefreshRequested(bool AutomaticallyNavigateFirstItem);
