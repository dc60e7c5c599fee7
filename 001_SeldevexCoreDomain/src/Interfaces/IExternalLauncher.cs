using Seldevex.Core.Domain.Models.Platform;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// (as h-f asked) Opens URIs outside the app.
/// </summary>
public interface IExternalLauncher
{
    Task<PlatformOperationResult> LaunchUriAsync(Uri uri, CancellationToken cancellationToken = default);
}
