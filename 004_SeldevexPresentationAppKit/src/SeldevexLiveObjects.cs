using System;
using System.Collections.Generic;

namespace Seldevex.Presentation.AppKit;

/// <summary>
/// Keeps weak references to native-backed objects while they are alive.
/// </summary>
public static class SeldevexLiveObjects
{
    private static readonly List<WeakReference<object>> _objects = [];

    public static void Track(object instance)
    {
        lock (_objects)
        {
            // Collected objects are dropped on each add, so the list does not grow without bound.
            _objects.RemoveAll(entry => !entry.TryGetTarget(out _));
            _objects.Add(new WeakReference<object>(instance));
        }
    }
}
