using System.Collections.Generic;

namespace Seldevex.Core.Domain.Models.PushRelay;

/// <summary>
/// Sends the client's current account ids so the relay can reconcile its list.
/// </summary>
public sealed record PushRelaySyncAccountsRequest(List<string> ClientAccountIds);
