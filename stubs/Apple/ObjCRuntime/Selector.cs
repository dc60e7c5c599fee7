// Stand-in for ObjCRuntime.Selector of the .NET for macOS bindings: like sel_registerName, the same
// name always gives the same handle and different names give different handles.
namespace ObjCRuntime;

public static class Selector
{
    private static readonly Dictionary<string, nint> _registered = new(StringComparer.Ordinal);

    public static nint GetHandle(string name)
    {
        lock (_registered)
        {
            if (!_registered.TryGetValue(name, out var handle))
            {
                handle = _registered.Count + 1;
                _registered.Add(name, handle);
            }
            return handle;
        }
    }
}
