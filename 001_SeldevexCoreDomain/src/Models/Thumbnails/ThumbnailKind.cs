/*
 * Thumbnail kind: a Gravatar image or a site favicon.
 */
namespace Seldevex.Core.Domain.Models.Thumbnails;

public enum ThumbnailKind
{
    Gravatar,
    Favicon
}
