// Stand-in for CoreMedia's CMSampleBuffer, CMBlockBuffer and CMAudioFormatDescription: a sample
// buffer holds a block of audio bytes and the stream description they are laid out in.
using AudioToolbox;
using Foundation;

namespace CoreMedia;

/// <summary>
/// Only three of CoreMedia's block buffer status codes are defined here.
/// </summary>
public enum CMBlockBufferError
{
    None = 0,
    BadOffsetParameter = -12703,
    BadLengthParameter = -12704,
}

public class CMAudioFormatDescription : NSObject
{
    internal CMAudioFormatDescription(AudioStreamBasicDescription description)
    {
        AudioStreamBasicDescription = description;
    }

    public AudioStreamBasicDescription? AudioStreamBasicDescription { get; }
}

public class CMBlockBuffer : NSObject
{
    private readonly byte[] _data;

    internal CMBlockBuffer(byte[] data)
    {
        _data = data;
    }

    public nuint DataLength => (nuint)_data.Length;

    public CMBlockBufferError CopyDataBytes(nuint offset, nuint dataLength, byte[] destination)
    {
        if (offset > (nuint)_data.Length)
        {
            return CMBlockBufferError.BadOffsetParameter;
        }
        if (offset + dataLength > (nuint)_data.Length || dataLength > (nuint)destination.Length)
        {
            return CMBlockBufferError.BadLengthParameter;
        }
        Array.Copy(_data, (int)offset, destination, 0, (int)dataLength);
        return CMBlockBufferError.None;
    }
}

public class CMSampleBuffer : NSObject
{
    private readonly AudioStreamBasicDescription _format;
    private readonly byte[] _data;

    internal CMSampleBuffer(AudioStreamBasicDescription format, byte[] data)
    {
        _format = format;
        _data = data;
    }

    public CMAudioFormatDescription? GetAudioFormatDescription()
        => Handle == IntPtr.Zero ? null : new CMAudioFormatDescription(_format);

    public CMBlockBuffer? GetDataBuffer()
        => Handle == IntPtr.Zero ? null : new CMBlockBuffer(_data);
}
