/*
 * Microphone contract: it lists devices and raises DevicesChanged, reports access status, and
 * starts sessions that send level values, or captured audio bytes at a given sample rate, to
 * caller callbacks.
 */
using Seldevex.Core.Domain.Models.Voice;

namespace Seldevex.Core.Domain.Interfaces;

public interface IMicrophoneService
{
    event EventHandler DevicesChanged;

    Task<IReadOnlyList<MicrophoneDevice>> GetDevicesAsync(CancellationToken cancellationToken = default);

    MicrophoneAccess GetAccessStatus();

    Task<MicrophoneSessionResult> StartLevelMonitorAsync(string deviceId, Action<double> levelChanged, CancellationToken cancellationToken = default);

    Task<MicrophoneSessionResult> StartCaptureAsync(string deviceId, int sampleRate, Action<ReadOnlyMemory<byte>> audioAvailable, Action<double> levelChanged, CancellationToken cancellationToken = default);
}
