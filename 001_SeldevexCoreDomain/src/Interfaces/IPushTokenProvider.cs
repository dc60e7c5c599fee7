/*
 * Current push token and last failure, both nullable; TokenChanged signals changes.
 */
namespace Seldevex.Core.Domain.Interfaces;

public interface IPushTokenProvider
{
    bool IsPushChannelAvailable { get; }
    string? CurrentToken { get; }
    string? LastFailure { get; }

    event EventHandler? TokenChanged;
}
