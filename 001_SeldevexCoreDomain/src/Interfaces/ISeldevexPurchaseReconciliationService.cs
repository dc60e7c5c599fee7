using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Accounts;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Reconciles Seldevex branded backend account and Store purchase state.
/// </summary>
public interface ISeldevexPurchaseReconciliationService
{
    /// <summary>
    /// Refreshes backend purchase state and redeems an eligible Store purchase once per device.
    /// </summary>
    Task<SeldevexPurchaseRefreshResult> RefreshAsync(bool checkoutCompleted = false, CancellationToken cancellationToken = default);
}
