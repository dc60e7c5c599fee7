// Stand-in for CoreGraphics' CGSize and CGRect value types.
using System.Runtime.InteropServices;

namespace CoreGraphics;

/// <summary>
/// Widths, heights and origins are double here, where the .NET for macOS bindings use nfloat.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct CGSize
{
    public CGSize(double width, double height)
    {
        Width = width;
        Height = height;
    }

    public double Width { get; set; }

    public double Height { get; set; }
}

[StructLayout(LayoutKind.Sequential)]
public struct CGRect
{
    public CGRect(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public double X { get; set; }

    public double Y { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }
}
