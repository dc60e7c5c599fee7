using System;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

public sealed record TemporalPointPayload(
    DateOnly? LocalDate,
    TimeOnly? LocalTime,
    DateTimeOffset? InstantUtc,
    string? TimeZoneId,
    int? UtcOffsetMinutes,
    TemporalPrecision Precision);

[JsonPolymorphic(TypeDiscriminatorPropertyName = "type")]
[JsonDerivedType(typeof(DeadlineTemporalPayload), "deadline")]
[JsonDerivedType(typeof(EventTemporalPayload), "event")]
[JsonDerivedType(typeof(DateRangeTemporalPayload), "dateRange")]
[JsonDerivedType(typeof(AvailabilityWindowTemporalPayload), "availabilityWindow")]
[JsonDerivedType(typeof(CoveragePeriodTemporalPayload), "coveragePeriod")]
[JsonDerivedType(typeof(ExpectedTemporalPayload), "expected")]
[JsonDerivedType(typeof(ExpirationTemporalPayload), "expiration")]
[JsonDerivedType(typeof(RenewalTemporalPayload), "renewal")]
[JsonDerivedType(typeof(TravelTemporalPayload), "travel")]
public abstract record TemporalPayload
{
    public double Confidence { get; init; }
}
