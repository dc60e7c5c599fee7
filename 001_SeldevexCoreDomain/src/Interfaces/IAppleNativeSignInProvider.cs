/*
 * Requests an AppleSignInCredential asynchronously; the result type allows null.
 */
using Seldevex.Core.Domain.Models.Accounts;

namespace Seldevex.Core.Domain.Interfaces;

public interface IAppleNativeSignInProvider
{
    Task<AppleSignInCredential?> RequestCredentialAsync(CancellationToken cancellationToken);
}
