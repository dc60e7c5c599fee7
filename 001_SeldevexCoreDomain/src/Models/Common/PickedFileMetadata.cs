using System.IO;

namespace Seldevex.Core.Domain.Models.Common;

/// <summary>
/// Represents a file that was picked by the user, including its full path and size in bytes.
/// </summary>
/// <param name="FullFilePath">Full path to the picked file.</param>
/// <param name="Size">Size of the picked file in bytes.</param>
public record PickedFileMetadata(string FullFilePath, long Size)
{
    public string FileName => Path.GetFileName(FullFilePath);
    /// <summary>
    /// Lowercased and keeps the leading dot. A missing extension or a null path yields an empty
    /// string.
    /// </summary>
    public string FileExtension => Path.GetExtension(FullFilePath)?.ToLowerInvariant() ?? string.Empty;
}
