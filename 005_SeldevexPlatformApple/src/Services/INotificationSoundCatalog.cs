using System.Collections.Generic;

namespace Seldevex.Platform.Apple.Services;

/// <summary>
/// Contract for the notification sounds the app can list, locate on disk and play by name.
/// </summary>
public interface INotificationSoundCatalog
{
    IReadOnlyList<string> Sounds { get; }
    string GetSourcePath(string sound);
    void Play(string sound);
}
