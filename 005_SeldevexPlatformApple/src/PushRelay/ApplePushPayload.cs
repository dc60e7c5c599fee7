using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Foundation;

namespace Seldevex.Platform.Apple.PushRelay;

/// <summary>
/// Converts a push notification's user info into string key/value pairs, skipping the APNs routing object.
/// </summary>
[SupportedOSPlatform("macos")]
[SupportedOSPlatform("ios17.0")]
public static class ApplePushPayload
{
    // APNs' routing object; it is not part of the payload.
    private const string ApsKey = "aps";

    /// <summary>
    /// Only entries whose key and value are both strings are kept; numbers, arrays and nested
    /// dictionaries are dropped.
    /// </summary>
    public static Dictionary<string, string> ToPayload(NSDictionary? userInfo)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        // A null user info gives an empty dictionary, never null.
        if (userInfo is null)
        {
            return result;
        }
        foreach (var (rawKey, rawValue) in userInfo)
        {
            if (rawKey is NSString key && rawValue is NSString value)
            {
                var name = key.ToString();
                if (name != ApsKey)
                {
                    result[name] = value.ToString();
                }
            }
        }
        return result;
    }
}
