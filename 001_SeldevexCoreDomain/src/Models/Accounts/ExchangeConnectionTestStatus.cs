/*
 * Result of an Exchange connection test, with rejected credentials kept apart from other failures.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public enum ExchangeConnectionTestStatus
{
    Succeeded,
    CredentialRejected,
    Failed
}
