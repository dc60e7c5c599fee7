/*
 * Fixed soft and hard time limits, plus a record that reports the stage, the domain and whether
 * progress is slow.
 */
using System;

namespace Seldevex.Core.Domain.Models.Accounts;

public static class AccountRouteDeadlines
{
    public static readonly TimeSpan Soft = TimeSpan.FromSeconds(8);
    public static readonly TimeSpan Hard = TimeSpan.FromSeconds(20);
}

public sealed record AccountRouteProgress(AccountRouteResolveStage Stage, string Domain, bool IsSlow);
