// Stand-in for Itenso.TimePeriod.TimeRange of the TimePeriodLibrary.NET package, which is not served here.
// It holds only the members that Seldevex.Core and its callers use: a start/end pair. Its ranges never change after
// construction, so the read-only flag the library takes is accepted and needs nothing more.
using System;

namespace Itenso.TimePeriod;

public class TimeRange
{
    public TimeRange(DateTime start, DateTime end) : this(start, end, false)
    {
    }

    public TimeRange(DateTime start, DateTime end, bool isReadOnly)
    {
        // Like the library, the earlier moment becomes the start whichever order they are given in.
        Start = start <= end ? start : end;
        End = start <= end ? end : start;
    }

    public DateTime Start { get; }

    public DateTime End { get; }
}
