using System.Net.Http;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.PushRelay.Socket.Transport;

/// <summary>
/// Dials the relay socket hub with the ASP.NET Core SignalR client.
/// </summary>
public sealed class SignalRRelayHubConnectionFactory : IRelayHubConnectionFactory
{
    public IRelayHubConnection Create(RelayHubConnectionSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return new SignalRRelayHubConnection(settings);
    }
}

/// <summary>
/// One SignalR hub connection. The bearer token comes from the settings' token source, the device id
/// travels in the <see cref="RelayDeviceHeaders.Device"/> header, and a refused negotiation leaves the
/// relay's problem in <see cref="LastProblem"/>.
/// </summary>
public sealed class SignalRRelayHubConnection : IRelayHubConnection
{
    private readonly HubConnection _connection;
    private PushRelayProblem? _lastProblem;

    public SignalRRelayHubConnection(RelayHubConnectionSettings settings)
    {
        _connection = new HubConnectionBuilder()
            .WithUrl(settings.HubUri, options =>
            {
                options.Transports = HttpTransportType.WebSockets;
                options.AccessTokenProvider = async () => await settings.AccessTokenProvider(CancellationToken.None).ConfigureAwait(false);
                options.Headers[RelayDeviceHeaders.Device] = settings.DeviceId.ToString("D");
                options.HttpMessageHandlerFactory = inner => new ProblemCapturingHandler(this) { InnerHandler = inner };
            })
            .Build();

        _connection.Closed += error => Closed?.Invoke(error) ?? Task.CompletedTask;
    }

    public PushRelayProblem? LastProblem => Volatile.Read(ref _lastProblem);

    public event Func<Exception?, Task>? Closed;

    public void OnHello(Func<RelaySocketHello, Task> handler) => _connection.On("hello", handler);

    public void OnEvent(Func<Dictionary<string, string>?, Task> handler) => _connection.On("event", handler);

    public void OnBye(Func<string, Task> handler) => _connection.On("bye", handler);

    public Task StartAsync(CancellationToken cancellationToken = default) => _connection.StartAsync(cancellationToken);

    public Task StopAsync(CancellationToken cancellationToken = default) => _connection.StopAsync(cancellationToken);

    public Task<int> AckAsync(IReadOnlyCollection<string> eventIds, CancellationToken cancellationToken = default)
        => _connection.InvokeAsync<int>("ack", eventIds, cancellationToken);

    public ValueTask DisposeAsync() => _connection.DisposeAsync();

    /// <summary>Reads the relay's problem body from a refused negotiation.</summary>
    private sealed class ProblemCapturingHandler(SignalRRelayHubConnection owner) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                Volatile.Write(ref owner._lastProblem,
                    RelaySocketProblemReader.Parse(body, (int)response.StatusCode, response.Headers.RetryAfter));
            }

            return response;
        }
    }
}
