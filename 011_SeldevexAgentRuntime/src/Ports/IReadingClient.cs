using System.Threading;
using System.Threading.Tasks;
using Seldevex.Mail.Api.Contracts.Assistant;

namespace Seldevex.Agent.Runtime.Ports;

public interface IReadingClient
{
    /// <summary>
    /// Null when no reading is produced.
    /// </summary>
    Task<AssistantReading?> ReadAsync(AssistantReadRequest request, CancellationToken ct);

    Task<AssistantComposeResult?> ComposeAsync(AssistantComposeRequest request, CancellationToken ct);
}
