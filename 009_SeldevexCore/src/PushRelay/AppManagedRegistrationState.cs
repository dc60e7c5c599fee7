using System;
using System.Text.Json.Serialization;

namespace Seldevex.Core.PushRelay;

/// <summary>
/// Persisted shape of a push subscription; serialized through AppManagedRegistrationJsonContext as
/// camel-case JSON, so renaming a property changes its JSON key.
/// </summary>
public sealed class AppManagedRegistrationRecord
{
    public string Provider { get; set; } = string.Empty;

    /// <summary>
    /// Null values are omitted when writing, so a null ExternalId produces no externalId key.
    /// </summary>
    public string? ExternalId { get; set; } = string.Empty;

    public string? ClientState { get; set; }

    public string? HistoryId { get; set; }

    public DateTimeOffset? ExpiresAt { get; set; }

    public DateTimeOffset RegisteredAt { get; set; }

    public bool RenewalDue { get; set; }

    public int Format { get; set; }
}

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(AppManagedRegistrationRecord))]
internal sealed partial class AppManagedRegistrationJsonContext : JsonSerializerContext
{
}
