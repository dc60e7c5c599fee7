/*
 * Gets thumbnails by email address, optionally awaiting the load, and clears the thumbnail cache.
 */
using System.Threading.Tasks;
using Seldevex.Core.Domain.Models.Thumbnails;

namespace Seldevex.Core.Domain.Interfaces;

public interface IThumbnailService
{
    Task ClearCache();

    ValueTask<ThumbnailResult> GetThumbnailAsync(string email, bool awaitLoad = false);
}
