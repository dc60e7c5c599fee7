namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Resolves the OS-level (preference) theme as a bool — `true` for dark, `false` for light.
/// App-level theme override / selection lives elsewhere (`IThemeService`).
/// </summary>
public interface IUnderlyingThemeService
{
    /// <summary>
    /// This is a synchronous read with no change event, so callers must query again to see later
    /// changes.
    /// </summary>
    bool IsUnderlyingThemeDark();
}
