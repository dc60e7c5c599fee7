using System.Threading;
using System.Threading.Tasks;

namespace Seldevex.Core.Services;

public interface IClipboardService
{
    Task<ClipboardResult> CopyTextAsync(string text, CancellationToken cancellationToken = default);
}

public sealed record ClipboardResult(bool IsSuccess, string ErrorMessage = null);
