namespace Seldevex.Mail.AI.Abstractions;

public sealed record TravelFactPayload : BriefingFactCapabilityPayload
{
    /// <summary>
    /// Defaults to an empty string rather than null, so a payload built or deserialized without
    /// this value still carries a non-null reference for readers.
    /// </summary>
    public string BookingReference { get; init; } = string.Empty;
}

public sealed record ReservationFactPayload : BriefingFactCapabilityPayload
{
    /// <summary>
    /// Reservation payloads keep their own Location, separate from SecurityFactPayload.Location,
    /// though both default to empty.
    /// </summary>
    public string ReservationReference { get; init; } = string.Empty;
    public string Location { get; init; } = string.Empty;
}

public sealed record SubscriptionFactPayload : BriefingFactCapabilityPayload
{
    public string ServiceName { get; init; } = string.Empty;
}

/// <summary>
/// Adds no members; the record type alone marks the category, and BriefingFactCapabilityPayload
/// supplies every field.
/// </summary>
public sealed record AccountFactPayload : BriefingFactCapabilityPayload;

public sealed record SecurityFactPayload : BriefingFactCapabilityPayload
{
    public string Device { get; init; } = string.Empty;
    public string Location { get; init; } = string.Empty;
}

public sealed record SupportFactPayload : BriefingFactCapabilityPayload
{
    public string TicketReference { get; init; } = string.Empty;
}

public sealed record NewsletterFactPayload : BriefingFactCapabilityPayload;

public sealed record PromotionFactPayload : BriefingFactCapabilityPayload;

public sealed record SocialFactPayload : BriefingFactCapabilityPayload;

public sealed record SystemNotificationFactPayload : BriefingFactCapabilityPayload;
