/*
 * Watches for microphone changes and reads captured audio. StartWatching registers AVFoundation
 * observers for devices connecting and disconnecting, plus a Core Audio listener on the system's
 * default input that gets a weak GCHandle to this service as client data. StopWatching tears all
 * three down, and the fields _connectedObserver, _disconnectedObserver and _listenerHandle carry
 * that state between the two calls. CaptureSession.TryRead copies one sample buffer into a reused
 * _raw array and decodes it into _mono.
 */
using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using AVFoundation;
using CoreMedia;
using Foundation;
using Serilog;

namespace Seldevex.Platform.Apple.Services
{
    public sealed partial class AppleMicrophoneService
    {
        /// <summary>
        /// Watches devices being plugged in and out, and the system's default input changing. Called
        /// under the watch lock; does nothing once disposed or while already watching.
        /// </summary>
        private void StartWatching()
        {
            // A non-null connected observer means an earlier call already registered; registering
            // again would deliver every notification twice.
            if (_isDisposed || _connectedObserver is not null)
            {
                return;
            }

            _connectedObserver = AVCaptureDevice.Notifications.ObserveWasConnected(OnDeviceConnected);
            _disconnectedObserver = AVCaptureDevice.Notifications.ObserveWasDisconnected(OnDeviceDisconnected);

            // The default input can change without any device being plugged in or out; only Core
            // Audio reports that. The handle is weak, so the listener does not keep the service
            // alive.
            _listenerHandle = GCHandle.Alloc(this, GCHandleType.Weak);
            try
            {
                unsafe
                {
                    var status = CoreAudio.AudioObjectAddPropertyListener(
                        CoreAudio.SystemObject,
                        in DefaultInputDeviceAddress,
                        &DefaultInputDeviceChanged,
                        GCHandle.ToIntPtr(_listenerHandle));
                    // Zero is success. Returning here keeps the handle allocated, so StopWatching
                    // can pass the same client data when it removes the listener.
                    if (status == 0)
                    {
                        return;
                    }

                    Log.Debug("Could not watch the default microphone: {Status}.", status);
                }
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Could not watch the default microphone.");
            }

            // Reached only when the listener was not added. Free resets the field, so
            // StopWatching's IsAllocated check skips the removal, while the device observers stay
            // registered.
            _listenerHandle.Free();
        }

        /// <summary>
        /// Undoes StartWatching; called under the watch lock, and safe to call when not watching.
        /// </summary>
        private void StopWatching()
        {
            if (_connectedObserver is not null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_connectedObserver);
                _connectedObserver.Dispose();
                // Nulling the field is what lets a later StartWatching register again, since that
                // method checks only _connectedObserver.
                _connectedObserver = null;
            }

            if (_disconnectedObserver is not null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_disconnectedObserver);
                _disconnectedObserver.Dispose();
                _disconnectedObserver = null;
            }

            if (_listenerHandle.IsAllocated)
            {
                try
                {
                    unsafe
                    {
                        // Core Audio matches a listener by object, address, function and client
                        // data, so these must equal the values given to the add call.
                        CoreAudio.AudioObjectRemovePropertyListener(
                            CoreAudio.SystemObject,
                            in DefaultInputDeviceAddress,
                            &DefaultInputDeviceChanged,
                            GCHandle.ToIntPtr(_listenerHandle));
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug(ex, "Could not stop watching the default microphone.");
                }

                // The handle is freed even when the removal threw, so the field never stays
                // allocated after a stop.
                _listenerHandle.Free();
            }
        }

        private static unsafe partial class CoreAudio
        {
            [DllImport(Library)]
            public static extern int AudioObjectAddPropertyListener(
                uint objectId,
                in PropertyAddress address,
                delegate* unmanaged<uint, uint, PropertyAddress*, IntPtr, int> listener,
                IntPtr clientData);

            [DllImport(Library)]
            public static extern int AudioObjectRemovePropertyListener(
                uint objectId,
                in PropertyAddress address,
                delegate* unmanaged<uint, uint, PropertyAddress*, IntPtr, int> listener,
                IntPtr clientData);
        }

        internal sealed partial class CaptureSession
        {
            /// <summary>
            /// Copies the buffer's 32-bit float samples, as the output asks for them, into _mono.
            /// False for a missing or empty buffer.
            /// </summary>
            private bool TryRead(CMSampleBuffer sampleBuffer, out int frames, out double sourceRate)
            {
                frames = 0;
                sourceRate = 0;

                using var description = sampleBuffer.GetAudioFormatDescription();
                if (description?.AudioStreamBasicDescription is not { } format)
                {
                    return false;
                }

                using var block = sampleBuffer.GetDataBuffer();
                if (block is null)
                {
                    return false;
                }

                // Each float counts as one frame, so the data is read as a single channel. For
                // example, 4096 bytes give 1024 frames, and trailing bytes short of a full float,
                // as in 4098, are dropped.
                var length = (int)block.DataLength;
                var count = length / sizeof(float);
                if (count == 0)
                {
                    return false;
                }

                // Both scratch arrays only grow and are reused across calls, so entries past the
                // current count hold older data and callers must go by frames.
                if (_raw.Length < length)
                {
                    _raw = new byte[length];
                }

                if (block.CopyDataBytes(0, (nuint)length, _raw) != CMBlockBufferError.None)
                {
                    return false;
                }

                if (_mono.Length < count)
                {
                    _mono = new float[count];
                }

                for (var frame = 0; frame < count; frame++)
                {
                    // Each value is read as little-endian from its 4-byte offset, whatever the
                    // host's byte order.
                    _mono[frame] = BinaryPrimitives.ReadSingleLittleEndian(_raw.AsSpan(frame * sizeof(float)));
                }

                frames = count;
                // The rate comes from the stream's format, for example 48000 for 48 kHz input. It
                // is set only on success, and every false return leaves both outputs at zero.
                sourceRate = format.SampleRate;
                return true;
            }
        }
    }
}
