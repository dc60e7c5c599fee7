/*
 * Turns an initial synchronization range into a UTC cutoff date counted back from a supplied
 * current time, or null for a range without a fixed span.
 */
using System;
using Seldevex.Core.Domain.Enums;

namespace Seldevex.Core.Domain.Extensions;

public static class InitialSynchronizationRangeExtensions
{
    public static DateTime? ToCutoffDateUtc(this InitialSynchronizationRange range, DateTime utcNow)
    {
        // Local or Unspecified times are converted so a returned cutoff is UTC; ToUniversalTime
        // treats Unspecified as local.
        var normalizedUtcNow = utcNow.Kind == DateTimeKind.Utc ? utcNow : utcNow.ToUniversalTime();

        // AddMonths clamps to month end: 31 May minus three months gives 28 or 29 February.
        return range switch
        {
            InitialSynchronizationRange.ThreeMonths => normalizedUtcNow.AddMonths(-3),
            InitialSynchronizationRange.SixMonths => normalizedUtcNow.AddMonths(-6),
            InitialSynchronizationRange.NineMonths => normalizedUtcNow.AddMonths(-9),
            InitialSynchronizationRange.OneYear => normalizedUtcNow.AddYears(-1),
            _ => null
        };
    }
}
