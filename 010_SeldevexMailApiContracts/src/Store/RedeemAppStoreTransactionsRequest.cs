using System.Collections.Generic;

namespace Seldevex.Mail.Api.Contracts.Store;

/// <summary>
/// Each entry is a signed transaction string, redeemed as a batch.
/// </summary>
public sealed record RedeemAppStoreTransactionsRequest(IReadOnlyList<string> SignedTransactions);

public sealed record AppStoreRedeemResultDto(
    bool IsUnlimitedAccountsEnabled,
    bool HasAiPackAccess,
    IReadOnlyList<AppStoreTransactionResultDto> Transactions);

/// <summary>
/// Outcome reports per-transaction results alongside the aggregate entitlement flags.
/// </summary>
public sealed record AppStoreTransactionResultDto(string OriginalTransactionId, string ProductId, string ProductCode, string Outcome);
