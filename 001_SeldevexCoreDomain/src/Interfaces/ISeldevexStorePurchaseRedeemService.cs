using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Models.Accounts;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Redeems Microsoft Store purchases through the platform StoreContext API.
/// </summary>
public interface ISeldevexStorePurchaseRedeemService
{
    /// <summary>
    /// Gets whether a known Store product can be redeemed. Signed-out users are not prompted here.
    /// </summary>
    Task<SeldevexStoreRedeemCandidate> GetRedeemCandidateAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Redeems the Windows Unlimited Accounts consumable once.
    /// </summary>
    Task<SeldevexStorePurchaseRedeemOutcome> RedeemUnlimitedAccountsAsync(SeldevexStoreRedeemCandidate candidate, CancellationToken cancellationToken = default);
}
