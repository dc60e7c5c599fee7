// Stand-in for AudioToolbox's audio format types (AudioFormatType, AudioFormatFlags,
// AudioStreamBasicDescription), with Core Audio's constant values.
using System.Runtime.InteropServices;

namespace AudioToolbox;

public enum AudioFormatType : uint
{
    LinearPCM = 0x6c70636d, // 'lpcm'
}

[Flags]
public enum AudioFormatFlags : uint
{
    IsFloat = 1 << 0,
    IsPacked = 1 << 3,
}

[StructLayout(LayoutKind.Sequential)]
public struct AudioStreamBasicDescription
{
    public double SampleRate;
    public AudioFormatType Format;
    public AudioFormatFlags FormatFlags;
    public int BytesPerPacket;
    public int FramesPerPacket;
    public int BytesPerFrame;
    public int ChannelsPerFrame;
    public int BitsPerChannel;
    public int Reserved;
}
