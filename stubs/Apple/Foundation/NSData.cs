// Stand-in for Foundation's NSData, NSString, NSUrl, NSError, NSDictionary and
// NSPersonNameComponents: managed objects that hold the bytes, text and values they are made with.
using System.Collections;

namespace Foundation;

public class NSData : NSObject
{
    private readonly byte[] _bytes;

    private NSData(byte[] bytes)
    {
        _bytes = bytes;
    }

    public nuint Length => (nuint)_bytes.Length;

    public static NSData FromArray(byte[] buffer) => new((byte[])buffer.Clone());

    public byte[] ToArray() => (byte[])_bytes.Clone();
}

public class NSString : NSObject
{
    private readonly string _value;

    public NSString(string value)
    {
        _value = value;
    }

    public override string ToString() => _value;
}

public class NSUrl : NSObject
{
    private NSUrl(string absoluteString)
    {
        AbsoluteString = absoluteString;
    }

    public string? AbsoluteString { get; }

    public string? Scheme => AbsoluteString is { } value && value.IndexOf(':') is > 0 and var colon
        ? value[..colon]
        : null;

    /// <summary>
    /// Like NSURL URLWithString:, gives null for text that is not a well-formed URL.
    /// </summary>
    public static NSUrl? FromString(string url)
        => Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out _) ? new NSUrl(url) : null;
}

public class NSError : NSObject
{
    /// <summary>
    /// The userInfo argument is dropped here, while NSError keeps it as its UserInfo.
    /// </summary>
    public NSError(NSString domain, nint code, NSDictionary? userInfo = null)
    {
        Domain = domain.ToString();
        Code = code;
    }

    public string Domain { get; }

    public nint Code { get; }

    public string LocalizedDescription => $"The operation couldn’t be completed. ({Domain} error {Code}.)";
}

public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
{
    private readonly List<KeyValuePair<NSObject, NSObject>> _entries = [];

    /// <summary>
    /// Duplicate keys are all kept as separate entries here, while an NSDictionary holds each key
    /// only once.
    /// </summary>
    public static NSDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys)
    {
        var dictionary = new NSDictionary();
        for (var i = 0; i < keys.Length; i++)
        {
            dictionary._entries.Add(new KeyValuePair<NSObject, NSObject>(keys[i], objects[i]));
        }
        return dictionary;
    }

    public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => _entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class NSPersonNameComponents : NSObject
{
    public string? GivenName { get; set; }

    public string? FamilyName { get; set; }
}
