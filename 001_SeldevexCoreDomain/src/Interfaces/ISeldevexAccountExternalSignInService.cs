/*
 * Declares sign-in entry points for three external providers, Apple, Google and Microsoft, each
 * paired with an availability flag, so callers can check a provider before starting its
 * cancellable asynchronous sign-in.
 */
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Accounts;

namespace Seldevex.Core.Domain.Interfaces;

public interface ISeldevexAccountExternalSignInService
{
    bool IsAppleAvailable { get; }

    bool IsGoogleAvailable { get; }

    bool IsMicrosoftAvailable { get; }

    Task<SeldevexAccountOperationResult> SignInWithAppleAsync(CancellationToken cancellationToken = default);

    Task<SeldevexAccountOperationResult> SignInWithGoogleAsync(CancellationToken cancellationToken = default);

    Task<SeldevexAccountOperationResult> SignInWithMicrosoftAsync(CancellationToken cancellationToken = default);
}
