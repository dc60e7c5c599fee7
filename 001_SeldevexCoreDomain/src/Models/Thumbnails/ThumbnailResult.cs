/*
 * Immutable record holding a file path, an app-data URI string and a ThumbnailKind.
 */
namespace Seldevex.Core.Domain.Models.Thumbnails;

public sealed record ThumbnailResult(
    string FilePath,
    string AppDataUri,
    ThumbnailKind Kind);
