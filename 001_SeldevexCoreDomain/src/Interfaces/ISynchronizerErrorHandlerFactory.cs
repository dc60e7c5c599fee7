using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Synchronization;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Centralized error handler for synchronizer errors.
/// Handles known errors (authentication, transient, specific) and surfaces unknown errors to the user.
/// </summary>
public interface ISynchronizerErrorHandlerFactory
{
    /// <summary>
    /// Handles known errors (CancellationToken, Auth, Transient, Specific).
    /// These are handled silently or with retry logic.
    /// <returns>True if error was handled, false if not a known error type.</returns>
    /// </summary>
    Task<bool> HandleErrorAsync(SynchronizerErrorContext error);
}
