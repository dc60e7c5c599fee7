namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Small values the app keeps by key between runs.
/// </summary>
public interface IConfigurationService
{
    T Get<T>(string key, T defaultValue = default);

    void Set(string key, object value);

    void Remove(string key);
}
