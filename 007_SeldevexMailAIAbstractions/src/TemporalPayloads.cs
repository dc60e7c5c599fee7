/*
 * Declares the JSON shapes for time expressions: a point that may carry a local date, local time,
 * instant, zone and offset with a precision, and a family of temporal records built from such
 * points. The family serializes with a "type" discriminator naming the concrete record.
 */
using System;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Every part is optional, so a point may hold only a date, only an instant, or both, and nothing
/// here checks that they agree.
/// </summary>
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
    /// <summary>
    /// Sits on the base record, so every variant carries it alongside its points.
    /// </summary>
    public double Confidence { get; init; }
}

public sealed record DeadlineTemporalPayload(TemporalPointPayload Due, DeadlineKind Kind, DeadlineAction Action) : TemporalPayload;

/// <summary>
/// End is nullable here and for travel arrival, while ranges, availability windows and coverage
/// periods require both ends.
/// </summary>
public sealed record EventTemporalPayload(TemporalPointPayload Start, TemporalPointPayload? End) : TemporalPayload;

public sealed record DateRangeTemporalPayload(TemporalPointPayload Start, TemporalPointPayload End) : TemporalPayload;

public sealed record AvailabilityWindowTemporalPayload(TemporalPointPayload Start, TemporalPointPayload End) : TemporalPayload;

public sealed record CoveragePeriodTemporalPayload(TemporalPointPayload Start, TemporalPointPayload End) : TemporalPayload;

public sealed record ExpectedTemporalPayload(TemporalPointPayload At) : TemporalPayload;

public sealed record ExpirationTemporalPayload(TemporalPointPayload At) : TemporalPayload;

public sealed record RenewalTemporalPayload(TemporalPointPayload At) : TemporalPayload;

public sealed record TravelTemporalPayload(TemporalPointPayload Departure, TemporalPointPayload? Arrival) : TemporalPayload;
