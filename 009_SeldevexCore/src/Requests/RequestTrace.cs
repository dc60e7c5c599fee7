using System;

namespace Seldevex.Core.Requests;

/// <summary>
/// Where a queued request came from (for example "assistant") and the id that ties its log lines together.
/// </summary>
public sealed record RequestTrace(string Source, Guid CorrelationId);
