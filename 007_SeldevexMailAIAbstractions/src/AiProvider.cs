using System.Text.Json;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Backend id strings are compared as exact values; altering one orphans settings that stored it.
/// </summary>
public static class AiBackendIds
{
    public const string Gateway = "gateway";
    public const string TypeSafe = "typesafe";
    public const string OpenAi = "openai";
}

public enum AiExecutionTarget
{
    Cloud,
    LocalNpu,
    LocalGpu,
    LocalCpu,
}

/// <summary>
/// Serialized as "auto" or "fast", so these strings are part of the request contract with backends.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<AiServiceTierPreference>))]
public enum AiServiceTierPreference
{
    [JsonStringEnumMemberName("auto")]
    Auto,

    [JsonStringEnumMemberName("fast")]
    Fast,
}

public interface IMeteredAiProvider
{
    Task<MeteredAiResult<JsonElement>> GenerateStructuredOutputAsync(
        MeteredAiRequest request,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// A backend is a metered provider that also describes itself, so callers can pick one by its
/// descriptor.
/// </summary>
public interface IAiInferenceBackend : IMeteredAiProvider
{
    AiInferenceBackendDescriptor Descriptor { get; }
}
