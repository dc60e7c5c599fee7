using System;
using System.Runtime.Versioning;
using System.Threading;
using Foundation;
using Seldevex.Core.Domain.Interfaces;

namespace Seldevex.Platform.Apple.PushRelay;

/// <summary>
/// Keeps the latest APNs device token, in lowercase hexadecimal form, and the last registration failure.
/// </summary>
[SupportedOSPlatform("macos")]
[SupportedOSPlatform("ios17.0")]
public sealed class ApplePushTokenProvider : IPushTokenProvider
{
    /// <summary>
    /// The token and failure are read and written together under this lock, so a reader never sees
    /// a new token alongside a stale failure.
    /// </summary>
    private readonly Lock _gate = new();
    private string? _token;
    private string? _failure;

    public bool IsPushChannelAvailable => true;

    public string? CurrentToken
    {
        get { using (_gate.EnterScope()) { return _token; } }
    }

    public string? LastFailure
    {
        get { using (_gate.EnterScope()) { return _failure; } }
    }

    public event EventHandler? TokenChanged;

    public void SetToken(NSData deviceToken)
    {
        ArgumentNullException.ThrowIfNull(deviceToken);
        // A 32-byte token becomes 64 lowercase hex characters; an empty token is ignored and does
        // not clear the stored one.
        var hex = Convert.ToHexStringLower(deviceToken.ToArray());
        if (hex.Length == 0)
        {
            return;
        }
        bool changed;
        using (_gate.EnterScope())
        {
            changed = !string.Equals(_token, hex, StringComparison.Ordinal);
            _token = hex;
            _failure = null;
        }
        // The event is raised outside the lock and only when the value changes, so handlers can
        // read the properties without deadlock.
        if (changed)
        {
            TokenChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void SetFailure(string failure)
    {
        using (_gate.EnterScope())
        {
            // A blank message is stored as "unknown", so a failure that was recorded never reads
            // back as empty; the token is kept.
            _failure = string.IsNullOrWhiteSpace(failure) ? "unknown" : failure;
        }
    }
}
