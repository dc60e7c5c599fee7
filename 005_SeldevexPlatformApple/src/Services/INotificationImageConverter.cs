namespace Seldevex.Platform.Apple.Services;

public interface INotificationImageConverter
{
    /// <summary>
    /// Returns false instead of throwing when the image cannot be written as PNG.
    /// </summary>
    bool TryWritePng(string sourcePath, string destinationPath);
}
