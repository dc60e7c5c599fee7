/*
 * Pairs a file path with its bytes; the name and lowercased extension come from the path.
 */
using System.IO;

namespace Seldevex.Core.Domain.Models.Common;

public record SharedFile(string FullFilePath, byte[] Data)
{
    public string FileName => Path.GetFileName(FullFilePath);
    public string FileExtension => Path.GetExtension(FullFilePath)?.ToLowerInvariant();
}
