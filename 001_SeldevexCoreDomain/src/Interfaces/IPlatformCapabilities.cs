/*
 * Two read-only flags for platform features: PushRelay and OAuthLoopbackRedirect.
 */
namespace Seldevex.Core.Domain.Interfaces;

public interface IPlatformCapabilities
{
    bool PushRelay { get; }
    bool OAuthLoopbackRedirect { get; }
}
