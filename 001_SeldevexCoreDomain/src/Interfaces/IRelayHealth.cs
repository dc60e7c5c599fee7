using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Interfaces;

/// <summary>
/// Health of the relay socket, as the socket coordinator reports it.
/// </summary>
public interface IRelayHealth
{
    bool IsSocketConnected { get; }
    bool IsFallbackActive { get; }
    DateTimeOffset? LastChangeUtc { get; }
    RelaySocketOutageKind LastOutage { get; }
    bool IsReconnecting { get; }
    event EventHandler Changed;
}
