/*
 * Tests the microphone service against capture devices that each test plugs in and removes. It
 * covers device listing with a default, access status and opening under each authorization state,
 * capture that resamples to 16-bit mono chunks and reports levels, and the devices-changed event.
 * The constructor grants access before each test, and Dispose disconnects every device plugged
 * during it, so each test starts from a known permission with no leftover devices.
 */
using System.Buffers.Binary;
using AVFoundation;
using Seldevex.Core.Domain.Models.Voice;
using Seldevex.Platform.Apple.Services;

namespace Seldevex.Platform.Apple.Tests;

// One class: the stand-in's devices and permission are process-wide.
public sealed class AppleMicrophoneServiceTests : IDisposable
{
    /// <summary>
    /// Holds every device connected by Plug, so Dispose can disconnect them all.
    /// </summary>
    private readonly List<AVCaptureDevice> _devices = [];

    public AppleMicrophoneServiceTests()
    {
        // Runs before each test, since xUnit builds a new instance per test; tests that need
        // another state override it afterwards.
        AVCaptureDevice.SetAuthorizationStatus(AVAuthorizationMediaType.Audio, AVAuthorizationStatus.Authorized);
        AVCaptureDevice.AccessPromptAnswer = true;
    }

    public void Dispose()
    {
        foreach (var device in _devices)
        {
            device.Disconnect();
        }
    }

    /// <summary>
    /// Creates a device that plays back the given samples at the given rate, and connects it
    /// immediately.
    /// </summary>
    private AVCaptureDevice Plug(string id, AVCaptureDeviceType type = AVCaptureDeviceType.BuiltInMicrophone, double rate = 48000, float[]? samples = null)
    {
        var device = new AVCaptureDevice(id, "Mic " + id, type, rate, samples ?? []);
        _devices.Add(device);
        device.Connect();
        return device;
    }

    [Fact]
    public async Task GetDevicesAsync_ListsConnectedDevicesAndMarksDefault()
    {
        Plug("built-in");
        Plug("usb", AVCaptureDeviceType.ExternalUnknown);
        // A device that was connected and then disconnected is left out of the list.
        Plug("gone").Disconnect();
        using var service = new AppleMicrophoneService();

        var devices = await service.GetDevicesAsync();

        // Only the built-in microphone is marked as default; the external device is not.
        Assert.Equal(
            [new MicrophoneDevice("built-in", "Mic built-in", true), new MicrophoneDevice("usb", "Mic usb", false)],
            devices);
    }

    /// <summary>
    /// The columns are the authorization state, the answer to the access prompt, what
    /// GetAccessStatus reports, and what opening a session yields. An undecided status is reported
    /// as allowed, while opening asks and follows the answer.
    /// </summary>
    [Theory]
    [InlineData(AVAuthorizationStatus.Authorized, true, MicrophoneAccess.Allowed, MicrophoneAccess.Allowed)]
    [InlineData(AVAuthorizationStatus.NotDetermined, true, MicrophoneAccess.Allowed, MicrophoneAccess.Allowed)]
    [InlineData(AVAuthorizationStatus.NotDetermined, false, MicrophoneAccess.Allowed, MicrophoneAccess.Denied)]
    [InlineData(AVAuthorizationStatus.Denied, true, MicrophoneAccess.Denied, MicrophoneAccess.Denied)]
    public async Task AccessStatus_AndOpeningFollowThePermission(AVAuthorizationStatus status, bool promptAnswer, MicrophoneAccess reported, MicrophoneAccess opened)
    {
        Plug("built-in");
        AVCaptureDevice.SetAuthorizationStatus(AVAuthorizationMediaType.Audio, status);
        AVCaptureDevice.AccessPromptAnswer = promptAnswer;
        using var service = new AppleMicrophoneService();

        Assert.Equal(reported, service.GetAccessStatus());
        var result = await service.StartLevelMonitorAsync("built-in", _ => { });
        // Session may be null when access is refused; using accepts null.
        using (result.Session)
        {
            Assert.Equal(opened, result.Access);
        }
    }

    [Fact]
    public async Task StartCapture_WithoutAnyDevice_ReportsNoDevice()
    {
        using var service = new AppleMicrophoneService();

        // With no device connected at all, the default fallback also fails and NoDevice is
        // returned.
        var result = await service.StartCaptureAsync("missing", 16000, _ => { }, _ => { });

        Assert.Equal(MicrophoneAccess.NoDevice, result.Access);
    }

    [Fact]
    public async Task StartCapture_DeliversResampled16BitMonoChunksOfATenthOfASecond()
    {
        // 10240 samples at 48 kHz: ten buffers of 1024 frames. At 16 kHz every third sample is
        // kept (3413 in all): two full chunks of 1600, filled by the last buffer, and a tail of
        // 213 delivered when the capture is disposed.
        var samples = Enumerable.Range(0, 10240).Select(i => (float)Math.Sin(i / 50.0) * 0.8f).ToArray();
        Plug("built-in", samples: samples);
        var chunks = new List<byte[]>();
        // Continuations run asynchronously, so the test does not resume inside the capture
        // callback while it holds the lock.
        var twoChunks = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var levels = new List<double>();
        using var service = new AppleMicrophoneService();

        // An unknown id falls back to the default device.
        var result = await service.StartCaptureAsync("unplugged", 16000, chunk =>
        {
            // Callbacks may come from another thread, so both lists are guarded by locks.
            lock (chunks)
            {
                chunks.Add(chunk.ToArray());
                if (chunks.Count == 2)
                {
                    twoChunks.TrySetResult();
                }
            }
        }, level => { lock (levels) levels.Add(level); });
        Assert.Equal(MicrophoneAccess.Allowed, result.Access);
        // The ten-second limit turns a stalled capture into a timeout instead of a hang.
        await twoChunks.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Disposing delivers the partial tail chunk.
        result.Session!.Dispose();

        // Lengths are in bytes at two per sample: 1600 samples give 3200, and the 213-sample tail
        // gives 426.
        Assert.Equal([3200, 3200, 426], chunks.Select(c => c.Length));
        var pcm = chunks.SelectMany(c => c).ToArray();
        for (var i = 0; i < pcm.Length / 2; i++)
        {
            // Output sample i is input sample 3i scaled by short.MaxValue, truncated and stored
            // little-endian. The 0.8 amplitude keeps every value inside the short range.
            Assert.Equal((short)(samples[3 * i] * short.MaxValue), BinaryPrimitives.ReadInt16LittleEndian(pcm.AsSpan(2 * i)));
        }
        Assert.NotEmpty(levels);
        // Every reported level lies between 0 and 1.
        Assert.All(levels, level => Assert.InRange(level, 0, 1));
    }

    [Fact]
    public void DevicesChanged_IsRaisedWhileSubscribed()
    {
        using var service = new AppleMicrophoneService();
        var raised = 0;
        EventHandler handler = (_, _) => raised++;

        service.DevicesChanged += handler;
        Plug("usb").Disconnect();
        service.DevicesChanged -= handler;
        Plug("later");

        // Connecting and disconnecting usb raises the event twice. The later device is plugged
        // after unsubscribing and adds nothing.
        Assert.Equal(2, raised);
    }
}
