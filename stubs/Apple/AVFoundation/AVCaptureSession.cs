// Stand-in for AVFoundation's capture session, device input, audio data output and AudioSettings.
// A running session reads its input device's samples in buffers of 1024 frames, lays them out as
// the output's AudioSettings ask (32-bit float little-endian PCM, interleaved, the requested
// channel count) at the device's own sample rate, and hands each CMSampleBuffer to
// the output's delegate on the delegate's queue. A session runs only while microphone access is
// authorized.
using System.Buffers.Binary;
using AudioToolbox;
using CoreFoundation;
using CoreMedia;
using Foundation;

namespace AVFoundation;

public class AudioSettings
{
    public AudioFormatType? Format { get; set; }

    public bool? LinearPcmFloat { get; set; }

    public int? LinearPcmBitDepth { get; set; }

    public bool? LinearPcmBigEndian { get; set; }

    public bool? LinearPcmNonInterleaved { get; set; }

    public int? NumberChannels { get; set; }

    public double? SampleRate { get; set; }
}

public interface IAVCaptureAudioDataOutputSampleBufferDelegate
{
    void DidOutputSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection);
}

public class AVCaptureConnection : NSObject
{
}

public class AVCaptureInput : NSObject
{
}

public class AVCaptureDeviceInput : AVCaptureInput
{
    private AVCaptureDeviceInput(AVCaptureDevice device)
    {
        Device = device;
    }

    public AVCaptureDevice Device { get; }

    public static AVCaptureDeviceInput? FromDevice(AVCaptureDevice device, out NSError? error)
    {
        if (!device.Connected)
        {
            // AVErrorDeviceNotConnected
            error = new NSError(new NSString("AVFoundationErrorDomain"), -11814);
            return null;
        }
        error = null;
        return new AVCaptureDeviceInput(device);
    }
}

public class AVCaptureOutput : NSObject
{
}

public class AVCaptureAudioDataOutput : AVCaptureOutput
{
    internal IAVCaptureAudioDataOutputSampleBufferDelegate? SampleBufferDelegate { get; private set; }

    internal DispatchQueue? SampleBufferCallbackQueue { get; private set; }

    public AudioSettings? AudioSettings { get; set; }

    public void SetSampleBufferDelegate(IAVCaptureAudioDataOutputSampleBufferDelegate? sampleBufferDelegate, DispatchQueue? sampleBufferCallbackDispatchQueue)
    {
        SampleBufferDelegate = sampleBufferDelegate;
        SampleBufferCallbackQueue = sampleBufferCallbackDispatchQueue;
    }
}

public class AVCaptureSession : NSObject
{
    private const int FramesPerBuffer = 1024;

    private readonly List<AVCaptureInput> _inputs = [];
    private readonly List<AVCaptureOutput> _outputs = [];
    private int _run;

    public AVCaptureInput[] Inputs => [.. _inputs];

    public bool Running { get; private set; }

    /// <summary>
    /// Does nothing in this stub. In AVFoundation, changes made between this call and
    /// CommitConfiguration are applied together as one update.
    /// </summary>
    public void BeginConfiguration()
    {
    }

    public void CommitConfiguration()
    {
    }

    /// <summary>
    /// Only rejects an input that is already added, unlike AVFoundation, which also refuses inputs
    /// the session cannot use.
    /// </summary>
    public bool CanAddInput(AVCaptureInput input) => !_inputs.Contains(input);

    public bool CanAddOutput(AVCaptureOutput output) => !_outputs.Contains(output);

    public void AddInput(AVCaptureInput input) => _inputs.Add(input);

    public void AddOutput(AVCaptureOutput output) => _outputs.Add(output);

    public void RemoveInput(AVCaptureInput input) => _inputs.Remove(input);

    public void RemoveOutput(AVCaptureOutput output) => _outputs.Remove(output);

    public void StartRunning()
    {
        if (Running
            || AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Audio) != AVAuthorizationStatus.Authorized
            || _inputs.OfType<AVCaptureDeviceInput>().FirstOrDefault() is not { Device.Connected: true } input)
        {
            return;
        }

        Running = true;
        var run = Interlocked.Increment(ref _run);
        var connection = new AVCaptureConnection();
        foreach (var output in _outputs.OfType<AVCaptureAudioDataOutput>())
        {
            if (output.SampleBufferDelegate is not { } target || output.SampleBufferCallbackQueue is not { } queue)
            {
                continue;
            }
            // Every AudioSettings value but the channel count is ignored, including the sample
            // rate, bit depth, endianness and interleaving. AVFoundation converts output to the
            // format the settings ask for.
            var format = Describe(output.AudioSettings, input.Device.SampleRate);
            var samples = input.Device.Samples;
            // Replays the device's fixed samples once per start and then delivers nothing more. A
            // real session keeps capturing until it is stopped.
            for (var start = 0; start < samples.Length; start += FramesPerBuffer)
            {
                var buffer = new CMSampleBuffer(format, Encode(samples.AsSpan(start, Math.Min(FramesPerBuffer, samples.Length - start)), format));
                queue.DispatchAsync(() =>
                {
                    // Buffers still queued when the session stops or the delegate changes are
                    // dropped.
                    if (Volatile.Read(ref _run) == run && Running && output.SampleBufferDelegate == target)
                    {
                        target.DidOutputSampleBuffer(output, buffer, connection);
                    }
                    else
                    {
                        buffer.Dispose();
                    }
                });
            }
        }
    }

    public void StopRunning()
    {
        Running = false;
        Interlocked.Increment(ref _run);
    }

    private static AudioStreamBasicDescription Describe(AudioSettings? settings, double deviceRate)
    {
        const int bits = 32;
        var channels = settings?.NumberChannels ?? 1;
        return new AudioStreamBasicDescription
        {
            SampleRate = deviceRate,
            Format = AudioFormatType.LinearPCM,
            FormatFlags = AudioFormatFlags.IsFloat | AudioFormatFlags.IsPacked,
            BytesPerPacket = bits / 8 * channels,
            FramesPerPacket = 1,
            BytesPerFrame = bits / 8 * channels,
            ChannelsPerFrame = channels,
            BitsPerChannel = bits,
        };
    }

    private static byte[] Encode(ReadOnlySpan<float> mono, AudioStreamBasicDescription format)
    {
        var bytes = new byte[mono.Length * format.BytesPerFrame];
        var width = format.BitsPerChannel / 8;
        for (var frame = 0; frame < mono.Length; frame++)
        {
            for (var channel = 0; channel < format.ChannelsPerFrame; channel++)
            {
                var slot = bytes.AsSpan(frame * format.BytesPerFrame + channel * width, width);
                BinaryPrimitives.WriteSingleLittleEndian(slot, mono[frame]);
            }
        }
        return bytes;
    }
}
