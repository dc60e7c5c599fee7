using System.Net.Http.Headers;
using System.Text.Json;
using Seldevex.Core.Domain.Models.PushRelay;

namespace Seldevex.PushRelay.Socket;

/// <summary>
/// Turns a refused relay response (status, problem body, Retry-After) into a <see cref="PushRelayProblem"/>.
/// </summary>
public static class RelaySocketProblemReader
{
    public static PushRelayProblem Parse(string? body, int status, RetryConditionHeaderValue? retryAfter)
    {
        string? code = null, title = null, detail = null, reason = null;
        int? retryAfterSeconds = null;
        Guid? subscriptionId = null;

        if (!string.IsNullOrWhiteSpace(body))
        {
            try
            {
                using var document = JsonDocument.Parse(body);
                if (document.RootElement.ValueKind == JsonValueKind.Object)
                {
                    var root = document.RootElement;
                    code = ReadString(root, "code");
                    title = ReadString(root, "title");
                    detail = ReadString(root, "detail");
                    reason = ReadString(root, "reason");
                    if (root.TryGetProperty("retryAfterSeconds", out var seconds) && seconds.ValueKind == JsonValueKind.Number && seconds.TryGetInt32(out var value))
                    {
                        retryAfterSeconds = value;
                    }

                    if (Guid.TryParse(ReadString(root, "subscriptionId"), out var subscription))
                    {
                        subscriptionId = subscription;
                    }
                }
            }
            catch (JsonException)
            {
                // Not a problem document: the status alone describes the refusal.
            }
        }

        if (retryAfterSeconds is null && retryAfter is not null)
        {
            var delay = retryAfter.Delta ?? (retryAfter.Date - DateTimeOffset.UtcNow);
            if (delay is { } wait)
            {
                retryAfterSeconds = Math.Max(0, (int)Math.Ceiling(wait.TotalSeconds));
            }
        }

        code ??= status switch
        {
            401 => PushRelayErrorCodes.Unauthorized,
            403 => PushRelayErrorCodes.Forbidden,
            404 => PushRelayErrorCodes.NotFound,
            409 => PushRelayErrorCodes.Conflict,
            429 => PushRelayErrorCodes.RateLimited,
            >= 500 => PushRelayErrorCodes.ServiceUnavailable,
            _ => PushRelayErrorCodes.InvalidResponse,
        };

        return new PushRelayProblem(code, status, title, detail, reason, retryAfterSeconds, subscriptionId);
    }

    private static string? ReadString(JsonElement root, string name)
        => root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
}
