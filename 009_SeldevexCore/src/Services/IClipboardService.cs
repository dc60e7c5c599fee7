/*
 * Copies text and reports the outcome as a PlatformOperationResult instead of throwing.
 */
using System.Threading;
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Platform;

namespace Seldevex.Core.Services;

public interface IClipboardService
{
    Task<PlatformOperationResult> CopyTextAsync(string text, CancellationToken cancellationToken = default);
}
