using System.Threading;
using System.Threading.Tasks;

namespace Seldevex.Authentication;

/// <summary>
/// Obtains a Google ID token for Seldevex Account Google Sign In.
/// </summary>
public interface IGoogleNativeSignInProvider
{
    /// <returns>The ID token, or <c>null</c> when none was obtained.</returns>
    Task<string?> RequestIdTokenAsync(CancellationToken cancellationToken);
}
