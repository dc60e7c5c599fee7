using System;
using System.Collections.Generic;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Discovery details the relay publishes; the calendar notification URL and socket details are
/// optional and default to null when absent.
/// </summary>
public sealed record PushRelayWellKnown(
    string Version,
    int ApiVersion,
    List<string> EgressIps,
    PushRelayMinAppVersion MinAppVersion,
    List<string> Providers,
    string GmailTopic,
    string GraphNotificationUrl,
    string GraphLifecycleUrl,
    string? GcalNotificationUrl = null,
    PushRelaySocketInfo? Socket = null);

public sealed record PushRelaySocketInfo(
    string Path,
    List<string> Platforms,
    List<PushRelaySocketKey> Keys);

/// <summary>
/// One socket signing key as elliptic-curve parameters, picked out by its key id.
/// </summary>
public sealed record PushRelaySocketKey(
    string Kid,
    string Kty,
    string Crv,
    string X,
    string Y);
