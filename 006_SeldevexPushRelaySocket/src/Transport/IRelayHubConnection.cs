using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.PushRelay.Socket.Transport;

/// <summary>
/// One dial of the relay socket hub: the relay's <c>hello</c>, <c>event</c> and <c>bye</c> messages
/// and the <c>ack</c> call, as <see cref="SeldevexRelaySocketClient"/> uses them.
/// </summary>
public interface IRelayHubConnection : IAsyncDisposable
{
    /// <summary>The problem the relay answered a refused dial with, when it sent one.</summary>
    PushRelayProblem? LastProblem { get; }

    event Func<Exception?, Task>? Closed;

    void OnHello(Func<RelaySocketHello, Task> handler);

    void OnEvent(Func<Dictionary<string, string>?, Task> handler);

    void OnBye(Func<string, Task> handler);

    Task StartAsync(CancellationToken cancellationToken = default);

    Task StopAsync(CancellationToken cancellationToken = default);

    /// <summary>Acknowledges events; the relay answers with the number it acknowledged.</summary>
    Task<int> AckAsync(IReadOnlyCollection<string> eventIds, CancellationToken cancellationToken = default);
}
