// Stand-in for AVFoundation's audio capture devices (AVCaptureDevice, its discovery session and
// the microphone permission). Devices are made by the caller with the samples they will capture
// and are connected and disconnected by hand, which posts AVFoundation's notifications; the
// permission state stands in for the system's privacy setting.
using Foundation;

namespace AVFoundation;

public enum AVMediaTypes
{
    Audio,
}

public enum AVAuthorizationMediaType
{
    Audio,
}

public enum AVAuthorizationStatus
{
    NotDetermined = 0,
    Restricted = 1,
    Denied = 2,
    Authorized = 3,
}

public enum AVCaptureDeviceType
{
    BuiltInMicrophone,
    ExternalUnknown,
}

public enum AVCaptureDevicePosition
{
    Unspecified = 0,
}

public class AVCaptureDevice : NSObject
{
    private static readonly List<AVCaptureDevice> _connected = [];
    private static AVAuthorizationStatus _audioStatus;

    /// <summary>
    /// Stand-in: a device with the given native sample rate whose capture yields
    /// <paramref name="samples"/> (mono, -1..1) once, from the start, each time a session runs.
    /// </summary>
    public AVCaptureDevice(string uniqueId, string localizedName, AVCaptureDeviceType deviceType, double sampleRate, float[] samples)
    {
        UniqueID = uniqueId;
        LocalizedName = localizedName;
        DeviceType = deviceType;
        SampleRate = sampleRate;
        Samples = samples;
    }

    public static NSString WasConnectedNotification { get; } = new("AVCaptureDeviceWasConnectedNotification");

    public static NSString WasDisconnectedNotification { get; } = new("AVCaptureDeviceWasDisconnectedNotification");

    /// <summary>
    /// Stand-in for the user's answer to the system's microphone prompt.
    /// </summary>
    public static bool AccessPromptAnswer { get; set; } = true;

    public string UniqueID { get; }

    public string? LocalizedName { get; }

    public AVCaptureDeviceType DeviceType { get; }

    public bool Connected { get; private set; }

    internal double SampleRate { get; }

    internal float[] Samples { get; }

    /// <summary>
    /// Stand-in for the system's privacy setting.
    /// </summary>
    public static void SetAuthorizationStatus(AVAuthorizationMediaType mediaType, AVAuthorizationStatus status)
    {
        if (mediaType == AVAuthorizationMediaType.Audio)
        {
            _audioStatus = status;
        }
    }

    public static AVAuthorizationStatus GetAuthorizationStatus(AVAuthorizationMediaType mediaType)
        => mediaType == AVAuthorizationMediaType.Audio ? _audioStatus : AVAuthorizationStatus.NotDetermined;

    /// <summary>
    /// Shows the prompt only while undetermined; afterwards answers from the stored decision.
    /// </summary>
    public static Task<bool> RequestAccessForMediaTypeAsync(AVAuthorizationMediaType mediaType)
    {
        if (GetAuthorizationStatus(mediaType) == AVAuthorizationStatus.NotDetermined)
        {
            SetAuthorizationStatus(mediaType, AccessPromptAnswer ? AVAuthorizationStatus.Authorized : AVAuthorizationStatus.Denied);
        }
        return Task.FromResult(GetAuthorizationStatus(mediaType) == AVAuthorizationStatus.Authorized);
    }

    /// <summary>
    /// The system default input: the first device still connected.
    /// </summary>
    public static AVCaptureDevice? GetDefaultDevice(AVMediaTypes mediaType)
    {
        lock (_connected)
        {
            return mediaType == AVMediaTypes.Audio ? _connected.FirstOrDefault() : null;
        }
    }

    public static AVCaptureDevice? DeviceWithUniqueID(string deviceUniqueID)
    {
        lock (_connected)
        {
            return _connected.FirstOrDefault(d => d.UniqueID == deviceUniqueID);
        }
    }

    internal static AVCaptureDevice[] ConnectedDevices()
    {
        lock (_connected)
        {
            return [.. _connected];
        }
    }

    /// <summary>
    /// Stand-in: plugs the device in.
    /// </summary>
    public void Connect()
    {
        lock (_connected)
        {
            if (Connected)
            {
                return;
            }
            Connected = true;
            _connected.Add(this);
        }
        NSNotificationCenter.DefaultCenter.PostNotificationName(WasConnectedNotification.ToString(), this);
    }

    /// <summary>
    /// Stand-in: unplugs the device.
    /// </summary>
    public void Disconnect()
    {
        lock (_connected)
        {
            if (!Connected)
            {
                return;
            }
            Connected = false;
            _connected.Remove(this);
        }
        NSNotificationCenter.DefaultCenter.PostNotificationName(WasDisconnectedNotification.ToString(), this);
    }

    public static class Notifications
    {
        public static NSObject ObserveWasConnected(EventHandler<NSNotificationEventArgs> handler)
            => NSNotificationCenter.DefaultCenter.AddObserver(WasConnectedNotification, n => handler(null!, new NSNotificationEventArgs(n)));

        public static NSObject ObserveWasDisconnected(EventHandler<NSNotificationEventArgs> handler)
            => NSNotificationCenter.DefaultCenter.AddObserver(WasDisconnectedNotification, n => handler(null!, new NSNotificationEventArgs(n)));
    }
}

public class AVCaptureDeviceDiscoverySession : NSObject
{
    private readonly AVCaptureDeviceType[] _deviceTypes;

    private AVCaptureDeviceDiscoverySession(AVCaptureDeviceType[] deviceTypes)
    {
        _deviceTypes = deviceTypes;
    }

    /// <summary>
    /// Connected devices of the given types, read when asked.
    /// </summary>
    public AVCaptureDevice[] Devices
        => [.. AVCaptureDevice.ConnectedDevices().Where(d => _deviceTypes.Contains(d.DeviceType))];

    public static AVCaptureDeviceDiscoverySession? Create(AVCaptureDeviceType[] deviceTypes, AVMediaTypes mediaType, AVCaptureDevicePosition position)
        => mediaType == AVMediaTypes.Audio ? new AVCaptureDeviceDiscoverySession(deviceTypes) : null;
}
