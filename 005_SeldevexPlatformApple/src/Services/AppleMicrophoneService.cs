using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AudioToolbox;
using AppKit;
using AVFoundation;
using CoreFoundation;
using CoreMedia;
using Foundation;
using ObjCRuntime;
using Seldevex.Core.Domain.Interfaces;
using Seldevex.Core.Domain.Models.Voice;
using Serilog;
using System.Threading;

namespace Seldevex.Platform.Apple.Services
{
    /// <summary>
    /// Lists the input devices and captures raw PCM from the selected one.
    /// </summary>
    public sealed partial class AppleMicrophoneService : IMicrophoneService, IDisposable
    {
        private readonly Lock _watchLock = new();
        private EventHandler _devicesChanged;
        private NSObject _connectedObserver;
        private NSObject _disconnectedObserver;
        private GCHandle _listenerHandle;
        private bool _isDisposed;

        /// <summary>
        /// The Core Audio property address of the default input device.
        /// </summary>
        private static readonly CoreAudio.PropertyAddress DefaultInputDeviceAddress = new(
            CoreAudio.DefaultInputDeviceSelector,
            CoreAudio.GlobalScope,
            CoreAudio.MainElement);

        /// <summary>
        /// Raised when the available devices may have changed.
        /// </summary>
        public event EventHandler DevicesChanged
        {
            add
            {
                lock (_watchLock)
                {
                    _devicesChanged += value;
                    // Called on every add while holding the lock, so StartWatching has to cope
                    // with being called again while it is already watching.
                    StartWatching();
                }
            }
            remove
            {
                lock (_watchLock)
                {
                    _devicesChanged -= value;
                    // Watching stops only once the last handler is gone.
                    if (_devicesChanged is null)
                    {
                        StopWatching();
                    }
                }
            }
        }

        public Task<IReadOnlyList<MicrophoneDevice>> GetDevicesAsync(CancellationToken cancellationToken = default)
        {
            var devices = new List<MicrophoneDevice>();

            try
            {
                var defaultId = AVCaptureDevice.GetDefaultDevice(AVMediaTypes.Audio)?.UniqueID;
                foreach (var device in GetAudioDevices())
                {
                    // Disconnected devices and ones without an id are left out, because the id is
                    // how a device is chosen again later.
                    if (device.Connected && !string.IsNullOrEmpty(device.UniqueID))
                    {
                        devices.Add(new MicrophoneDevice(
                            device.UniqueID,
                            device.LocalizedName ?? string.Empty,
                            string.Equals(device.UniqueID, defaultId, StringComparison.Ordinal)));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not list the microphones.");
            }

            // A listing error gives a partial or empty list, never an exception.
            return Task.FromResult<IReadOnlyList<MicrophoneDevice>>(devices);
        }

        public MicrophoneAccess GetAccessStatus()
        {
            try
            {
                // NotDetermined counts as Allowed here, since the prompt is only shown when a
                // device is opened.
                return AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Audio) switch
                {
                    AVAuthorizationStatus.Denied => MicrophoneAccess.Denied,
                    AVAuthorizationStatus.Restricted => MicrophoneAccess.Denied,
                    _ => MicrophoneAccess.Allowed
                };
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Could not read the microphone access status.");
                // If the status can't be read, access is assumed, so the UI doesn't block; opening
                // the device still checks again.
                return MicrophoneAccess.Allowed;
            }
        }

        public Task<MicrophoneSessionResult> StartLevelMonitorAsync(string deviceId, Action<double> levelChanged, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(levelChanged);
            return OpenAsync(deviceId, levelChanged, null, 0, cancellationToken);
        }

        public Task<MicrophoneSessionResult> StartCaptureAsync(string deviceId, int sampleRate, Action<ReadOnlyMemory<byte>> audioAvailable, Action<double> levelChanged, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(audioAvailable);
            ArgumentNullException.ThrowIfNull(levelChanged);
            ArgumentOutOfRangeException.ThrowIfLessThan(sampleRate, 8000);

            return OpenAsync(deviceId, levelChanged, audioAvailable, sampleRate, cancellationToken);
        }

        private static async Task<MicrophoneSessionResult> OpenAsync(string deviceId, Action<double> levelChanged, Action<ReadOnlyMemory<byte>> audioAvailable, int sampleRate, CancellationToken cancellationToken)
        {
            try
            {
                // NotDetermined triggers the system prompt. Authorized falls through, as does any
                // status not listed here.
                switch (AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Audio))
                {
                    case AVAuthorizationStatus.Denied:
                    case AVAuthorizationStatus.Restricted:
                        return MicrophoneSessionResult.Failed(MicrophoneAccess.Denied);
                    case AVAuthorizationStatus.NotDetermined:
                        // The prompt result decides; a refusal is reported as Denied rather than
                        // thrown.
                        if (!await AVCaptureDevice.RequestAccessForMediaTypeAsync(AVAuthorizationMediaType.Audio).ConfigureAwait(false))
                        {
                            return MicrophoneSessionResult.Failed(MicrophoneAccess.Denied);
                        }
                        break;
                }

                cancellationToken.ThrowIfCancellationRequested();

                // An unknown or disconnected device id falls back to the system default rather
                // than failing.
                var device = FindDevice(deviceId) ?? AVCaptureDevice.GetDefaultDevice(AVMediaTypes.Audio);
                if (device is null)
                {
                    return MicrophoneSessionResult.Failed(MicrophoneAccess.NoDevice);
                }

                // AVCaptureSession blocks while it configures and starts, so that happens off the
                // UI thread.
                return await Task.Run(() => CaptureSession.Start(device, levelChanged, audioAvailable, sampleRate), cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to the caller instead of being reported as a failed
                // open.
                throw;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not open the microphone.");
                return MicrophoneSessionResult.Failed(MicrophoneAccess.Failed);
            }
        }

        public void Dispose()
        {
            lock (_watchLock)
            {
                // Set under the same lock as subscribe and unsubscribe, so a later add can see
                // that the service is disposed.
                _isDisposed = true;
                _devicesChanged = null;
                StopWatching();
            }
        }

        private static AVCaptureDevice[] GetAudioDevices()
        {
            using var discovery = AVCaptureDeviceDiscoverySession.Create(new[]
            {
                AVCaptureDeviceType.BuiltInMicrophone,
                AVCaptureDeviceType.ExternalUnknown
            }, AVMediaTypes.Audio, AVCaptureDevicePosition.Unspecified);

            return discovery?.Devices ?? Array.Empty<AVCaptureDevice>();
        }

        private static AVCaptureDevice FindDevice(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
            {
                return null;
            }

            var device = AVCaptureDevice.DeviceWithUniqueID(deviceId);
            if (device is not null && device.Connected)
            {
                return device;
            }

            Log.Debug("The selected microphone is no longer available. Using the system default.");
            return null;
        }

        private void OnDeviceConnected(object sender, NSNotificationEventArgs e)
        {
            RaiseDevicesChanged();
        }

        private void OnDeviceDisconnected(object sender, NSNotificationEventArgs e)
        {
            RaiseDevicesChanged();
        }

        private void RaiseDevicesChanged()
        {
            EventHandler handler;

            lock (_watchLock)
            {
                // The handler is copied under the lock and invoked outside it, so a handler can
                // add or remove subscriptions without deadlocking.
                handler = _devicesChanged;
            }

            try
            {
                handler?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "A microphone change handler failed.");
            }
        }

        /// <summary>
        /// A native Core Audio listener; exceptions must never escape into native code, so every
        /// failure is logged and 0 is returned.
        /// </summary>
        [UnmanagedCallersOnly]
        private static unsafe int DefaultInputDeviceChanged(uint objectId, uint addressCount, CoreAudio.PropertyAddress* addresses, IntPtr clientData)
        {
            try
            {
                // clientData is the GCHandle to this service; the type test skips the call when
                // the target is gone.
                if (GCHandle.FromIntPtr(clientData).Target is AppleMicrophoneService service)
                {
                    service.RaiseDevicesChanged();
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "A default microphone change could not be reported.");
            }

            return 0;
        }

        private static partial class CoreAudio
        {
            private const string Library = "/System/Library/Frameworks/CoreAudio.framework/CoreAudio";

            /// <summary>
            /// The Core Audio system object id whose properties include the default input device.
            /// </summary>
            public const uint SystemObject = 1;

            // 'dIn '
            public const uint DefaultInputDeviceSelector = 0x64496E20;

            // 'glob'
            public const uint GlobalScope = 0x676C6F62;

            public const uint MainElement = 0;

            public readonly record struct PropertyAddress(uint Selector, uint Scope, uint Element);
        }

        /// <summary>
        /// An open microphone capture. Stops the session that owns it when it's disposed.
        /// </summary>
        internal sealed partial class CaptureSession : NSObject, IAVCaptureAudioDataOutputSampleBufferDelegate
        {
            /// <summary>
            /// How often level updates are raised. Frequent enough to feel live, not frequent
            /// enough to flood the UI.
            /// </summary>
            private const double ReportIntervalSeconds = 1.0 / 30;

            /// <summary>
            /// How quickly the level falls back down between loud buffers, in units a second.
            /// </summary>
            private const double ReleasePerSecond = 1.6;

            private const double ChunkSeconds = 0.1;

            private readonly Lock _lock = new();
            private readonly AVCaptureSession _session;
            private readonly AVCaptureAudioDataOutput _output;
            private readonly DispatchQueue _queue;
            private readonly Action<double> _levelChanged;
            private readonly Action<ReadOnlyMemory<byte>> _audioAvailable;
            private readonly int _sampleRate;

            // Scratch buffers for the bytes of a sample buffer and its mono samples.
            private byte[] _raw = Array.Empty<byte>();
            private float[] _mono = Array.Empty<float>();

            // Resampling state, carried across buffers.
            private readonly short[] _chunk;
            private int _chunkLength;
            private double _resamplePosition;
            private float _previousSample;

            private double _level;
            private double _sinceReport;
            private bool _isStopped;

            private CaptureSession(AVCaptureSession session, AVCaptureAudioDataOutput output, Action<double> levelChanged, Action<ReadOnlyMemory<byte>> audioAvailable, int sampleRate)
            {
                _session = session;
                _output = output;
                _levelChanged = levelChanged;
                _audioAvailable = audioAvailable;
                _sampleRate = sampleRate;
                // The chunk is 0.1 s of output samples, for example 1600 at 16000 Hz. The floor of
                // one keeps a zero or tiny rate from making an empty array that the resampler
                // could never fill.
                _chunk = new short[Math.Max(1, (int)(sampleRate * ChunkSeconds))];
                _queue = new DispatchQueue("com.winomail.microphone");
            }

            public static MicrophoneSessionResult Start(AVCaptureDevice device, Action<double> levelChanged, Action<ReadOnlyMemory<byte>> audioAvailable, int sampleRate)
            {
                var input = AVCaptureDeviceInput.FromDevice(device, out var error);
                if (input is null)
                {
                    Log.Warning("Could not open the microphone {Name}: {Error}.", device.LocalizedName, error?.LocalizedDescription);
                    return MicrophoneSessionResult.Failed(MicrophoneAccess.Failed);
                }

                var session = new AVCaptureSession();
                var output = new AVCaptureAudioDataOutput
                {
                    AudioSettings = new AudioSettings
                    {
                        // 32-bit float, little-endian, interleaved mono.
                        Format = AudioFormatType.LinearPCM,
                        LinearPcmFloat = true,
                        LinearPcmBitDepth = 32,
                        LinearPcmBigEndian = false,
                        LinearPcmNonInterleaved = false,
                        NumberChannels = 1,
                        SampleRate = sampleRate > 0 ? sampleRate : 16000
                    }
                };

                session.BeginConfiguration();
                // The configuration is committed on this path too, so every BeginConfiguration is
                // matched before the objects are released.
                if (!session.CanAddInput(input) || !session.CanAddOutput(output))
                {
                    session.CommitConfiguration();
                    Log.Warning("The microphone {Name} cannot be added to a capture session.", device.LocalizedName);
                    input.Dispose();
                    output.Dispose();
                    session.Dispose();
                    return MicrophoneSessionResult.Failed(MicrophoneAccess.Failed);
                }

                session.AddInput(input);
                session.AddOutput(output);
                session.CommitConfiguration();

                var capture = new CaptureSession(session, output, levelChanged, audioAvailable, sampleRate);

                // The delegate is set only after the capture object exists, so callbacks never see
                // half-set fields. They run on the capture's own serial queue.
                output.SetSampleBufferDelegate(capture, capture._queue);
                session.StartRunning();

                // If the session didn't start, authorization is checked again to tell a refused
                // permission apart from a device failure.
                if (!session.Running)
                {
                    capture.Dispose();
                    return MicrophoneSessionResult.Failed(
                        AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Audio) == AVAuthorizationStatus.Authorized
                            ? MicrophoneAccess.Failed
                            : MicrophoneAccess.Denied);
                }

                return new MicrophoneSessionResult(MicrophoneAccess.Allowed, capture);
            }

            [Export("captureOutput:didOutputSampleBuffer:fromConnection:")]
            public void DidOutputSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
            {
                // Chunk and level are captured inside the lock but delivered after it, so a slow
                // or reentrant handler never runs while the lock is held.
                var chunk = ReadOnlyMemory<byte>.Empty;
                var report = false;
                double level;

                try
                {
                    lock (_lock)
                    {
                        if (_isStopped)
                        {
                            // Buffers already queued on the dispatch queue can still arrive after
                            // Stop; they are dropped so the resampler state is left alone once the
                            // tail has been taken.
                            return;
                        }

                        if (!TryRead(sampleBuffer, out var frames, out var sourceRate))
                        {
                            return;
                        }

                        // The level follows the loudest sample of the buffer.
                        var peak = 0f;
                        var data = _mono.AsSpan(0, frames);
                        for (var i = 0; i < data.Length; i++)
                        {
                            peak = Math.Max(peak, Math.Abs(data[i]));
                        }

                        if (_audioAvailable is not null)
                        {
                            chunk = Resample(frames, sourceRate);
                        }

                        // Duration comes from the source rate, not the requested one, so the
                        // release and the report interval track real time whatever rate is asked
                        // for.
                        var duration = frames / sourceRate;

                        // The square root lifts quiet input and the factor 1.4 scales it before
                        // clamping to 0..1. Between loud buffers the level drops by 1.6 per second
                        // of audio, so a 10 ms buffer lowers it by at most 0.016.
                        _level = Math.Max(Math.Clamp(Math.Sqrt(peak) * 1.4, 0, 1), _level - ReleasePerSecond * duration);
                        _sinceReport += duration;

                        // Reports come from audio time, so about 30 updates a second; the reset
                        // drops any overshoot instead of carrying it forward.
                        if (_sinceReport >= ReportIntervalSeconds)
                        {
                            _sinceReport = 0;
                            report = true;
                        }

                        level = _level;
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug(ex, "Could not read a microphone buffer.");
                    return;
                }
                finally
                {
                    // Runs on every path, including the early returns, so each sample buffer is
                    // released right away.
                    sampleBuffer.Dispose();
                }

                if (!chunk.IsEmpty)
                {
                    Deliver(chunk);
                }

                if (report)
                {
                    Report(level);
                }
            }

            private ReadOnlyMemory<byte> Resample(int frames, double sourceRate)
            {
                // Linear interpolation, one output sample at a time.
                var ratio = sourceRate / _sampleRate;

                var result = ReadOnlyMemory<byte>.Empty;

                // Stops one source sample short of the end because interpolation needs index + 1;
                // that last sample is kept as _previousSample, and the position carries over, so
                // output joins across buffers without a gap or a repeat.
                while (_resamplePosition < frames - 1)
                {
                    var index = (int)Math.Floor(_resamplePosition);
                    var fraction = (float)(_resamplePosition - index);

                    // A negative index only happens when the rebased position falls between the
                    // previous buffer's last sample and this buffer's first, so that sample stands
                    // in for index -1.
                    var a = index < 0 ? _previousSample : _mono[index];
                    var b = _mono[index + 1];

                    var sample = a + (b - a) * fraction;
                    // Float samples in -1..1 scale to 16-bit; the clamp keeps values slightly over
                    // full scale from wrapping around when cast to short.
                    _chunk[_chunkLength++] = (short)Math.Clamp(sample * short.MaxValue, short.MinValue, short.MaxValue);

                    // Only the latest full chunk is returned. If one buffer fills the chunk twice,
                    // the earlier bytes are replaced by the later ones, so the chunk must hold at
                    // least a buffer's worth of output.
                    if (_chunkLength == _chunk.Length)
                    {
                        result = TakeChunk();
                    }

                    _resamplePosition += ratio;
                }

                // Rebases the position onto the next buffer. With 48000 Hz in and 16000 Hz out
                // (ratio 3) and 1024 frames, the loop leaves off at 1024 and this leaves 0, so the
                // next buffer starts on its first sample.
                _resamplePosition -= frames;
                _previousSample = _mono[frames - 1];

                return result;
            }

            private ReadOnlyMemory<byte> TakeChunk()
            {
                if (_chunkLength == 0)
                {
                    return ReadOnlyMemory<byte>.Empty;
                }

                var bytes = new byte[_chunkLength * 2];
                for (var i = 0; i < _chunkLength; i++)
                {
                    BinaryPrimitives.WriteInt16LittleEndian(bytes.AsSpan(i * 2), _chunk[i]);
                }

                _chunkLength = 0;
                return bytes;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Stop();
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Stopping the session comes first, outside the lock, so a callback in progress can
            /// finish. Only then is the session marked stopped and the partial chunk taken, so the
            /// tail is the last audio delivered.
            /// </summary>
            private void Stop()
            {
                lock (_lock)
                {
                    if (_isStopped)
                    {
                        return;
                    }
                }

                try
                {
                    _session.StopRunning();
                }
                catch (Exception ex)
                {
                    Log.Debug(ex, "Could not stop the microphone session.");
                }

                ReadOnlyMemory<byte> tail;

                lock (_lock)
                {
                    _isStopped = true;
                    tail = TakeChunk();
                }

                _output.SetSampleBufferDelegate(null, null);

                foreach (var input in _session.Inputs)
                {
                    _session.RemoveInput(input);
                }
                _session.RemoveOutput(_output);

                _output.Dispose();
                _session.Dispose();
                _queue.Dispose();

                // The tail goes out after teardown and outside the lock, the same way live chunks
                // are delivered.
                if (!tail.IsEmpty)
                {
                    Deliver(tail);
                }
            }

            private void Deliver(ReadOnlyMemory<byte> chunk)
            {
                try
                {
                    _audioAvailable?.Invoke(chunk);
                }
                catch (Exception ex)
                {
                    Log.Debug(ex, "A microphone audio handler failed.");
                }
            }

            private void Report(double level)
            {
                try
                {
                    _levelChanged(level);
                }
                catch (Exception ex)
                {
                    Log.Debug(ex, "A microphone level handler failed.");
                }
            }
        }
    }
}
