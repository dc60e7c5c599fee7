// Stand-in for Foundation's NSObject and the Register/Export attributes of the .NET for macOS
// bindings. Each object gets a unique non-zero handle in place of a native pointer; Dispose
// releases it, leaving Handle zero as the bindings do.
using System.Threading;

namespace Foundation;

public class NSObject : IDisposable
{
    private static long _lastHandle;

    public NSObject()
    {
        Handle = (nint)Interlocked.Increment(ref _lastHandle);
    }

    public nint Handle { get; private set; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        Handle = IntPtr.Zero;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterAttribute : Attribute
{
    public RegisterAttribute()
    {
    }

    public RegisterAttribute(string name)
    {
        Name = name;
    }

    public string? Name { get; }
}

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
public sealed class ExportAttribute : Attribute
{
    public ExportAttribute(string selector)
    {
        Selector = selector;
    }

    public string Selector { get; }
}
