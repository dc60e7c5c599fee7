using System;

namespace Seldevex.Platform.Apple.Security;

/// <summary>
/// The application's identity (its bundle identifier) that scopes keychain service names.
/// </summary>
public sealed record AppleApplicationIdentity(string Value);
