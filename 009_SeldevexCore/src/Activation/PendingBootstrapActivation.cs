using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Activation;

/// <summary>
/// Activation captured during startup.
/// </summary>
public sealed class PendingBootstrapActivation
{
    public string TileId { get; init; }

    public PendingBootstrapActivationKind Kind { get; init; }

    public string LaunchArguments { get; init; }

    /// <summary>
    /// Absolute protocol URI preserved verbatim.
    /// </summary>
    public string ProtocolUri { get; init; }

    /// <summary>
    /// Absolute local file paths.
    /// </summary>
    public string[] FilePaths { get; init; } = Array.Empty<string>();

    public SeldevexApplicationMode Mode { get; init; }

    /// <summary>
    /// Defaults to the UTC time at construction. An object initializer can override it.
    /// </summary>
    public DateTimeOffset CreatedAtUtc { get; init; } = DateTimeOffset.UtcNow;
}
