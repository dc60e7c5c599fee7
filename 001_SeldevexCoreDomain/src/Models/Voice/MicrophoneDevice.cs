/*
 * A microphone's id, name, and whether it is the default.
 */
namespace Seldevex.Core.Domain.Models.Voice;

public sealed record MicrophoneDevice(string Id, string Name, bool IsDefault);
