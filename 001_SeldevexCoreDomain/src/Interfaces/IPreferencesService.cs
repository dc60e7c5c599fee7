using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Interfaces;

public interface IPreferencesService
{
    SyncMethod SyncMethod { get; }

    /// <summary>
    /// Raised with the name of the preference that changed.
    /// </summary>
    event EventHandler<string> PreferenceChanged;
}
