/*
 * Fixed string product ids for the unlimited-accounts and AI pack store purchases.
 */
namespace Seldevex.Core.Domain.Models.Accounts;

public static class AppStoreProductIds
{
    public const string UnlimitedAccounts = "UNLIMITED_ACCOUNTS";
    public const string AiPack = "AI_PACK";
}
