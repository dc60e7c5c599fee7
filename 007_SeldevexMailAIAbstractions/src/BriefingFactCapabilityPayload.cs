using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// The "category" tag chooses the concrete type on deserialization, so tag strings must stay stable
/// once data is stored; a type missing from this list cannot be serialized through the base type.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "category")]
[JsonDerivedType(typeof(GeneralFactPayload), "general")]
[JsonDerivedType(typeof(ConversationFactPayload), "conversation")]
[JsonDerivedType(typeof(MeetingFactPayload), "meeting")]
[JsonDerivedType(typeof(CalendarEventFactPayload), "calendarEvent")]
[JsonDerivedType(typeof(TaskFactPayload), "task")]
[JsonDerivedType(typeof(ApprovalFactPayload), "approval")]
[JsonDerivedType(typeof(DocumentFactPayload), "document")]
[JsonDerivedType(typeof(FinanceFactPayload), "finance")]
[JsonDerivedType(typeof(PurchaseFactPayload), "purchase")]
[JsonDerivedType(typeof(ShipmentFactPayload), "shipment")]
[JsonDerivedType(typeof(TravelFactPayload), "travel")]
[JsonDerivedType(typeof(ReservationFactPayload), "reservation")]
[JsonDerivedType(typeof(SubscriptionFactPayload), "subscription")]
[JsonDerivedType(typeof(AccountFactPayload), "account")]
[JsonDerivedType(typeof(SecurityFactPayload), "security")]
[JsonDerivedType(typeof(SupportFactPayload), "support")]
[JsonDerivedType(typeof(NewsletterFactPayload), "newsletter")]
[JsonDerivedType(typeof(PromotionFactPayload), "promotion")]
[JsonDerivedType(typeof(SocialFactPayload), "social")]
[JsonDerivedType(typeof(SystemNotificationFactPayload), "systemNotification")]
public abstract record BriefingFactCapabilityPayload : IIntelligenceCapabilityPayload
{
    public Guid BriefingId { get; set; }

    public DateTimeOffset OccurredAtUtc { get; set; }

    public MessageKind Kind { get; set; }

    public BriefingStatus Status { get; set; }

    public MailPriority Urgency { get; set; }

    /// <summary>
    /// Defaults to a no-action payload so consumers never see a null action when the JSON omits it.
    /// </summary>
    public BriefingActionPayload PrimaryAction { get; set; } = new NoActionPayload();

    /// <summary>
    /// Starts empty rather than null, so callers can enumerate without a null check.
    /// </summary>
    public IReadOnlyList<TemporalPayload> TemporalReferences { get; set; } = Array.Empty<TemporalPayload>();

    public double Confidence { get; set; }
}

/// <summary>
/// Types with no extra fields still need their own record so the tag survives a round trip.
/// </summary>
public sealed record GeneralFactPayload : BriefingFactCapabilityPayload;

public sealed record ConversationFactPayload : BriefingFactCapabilityPayload;

public sealed record MeetingFactPayload : BriefingFactCapabilityPayload
{
    /// <summary>
    /// Init-only like the other subtype fields, so it is set once when the payload is built or
    /// deserialized, while base fields stay mutable.
    /// </summary>
    public string Location
    {
        get;
        init;
    } = string.Empty;
}

public sealed record CalendarEventFactPayload : BriefingFactCapabilityPayload
{
    public string Location
    {
        get;
        init;
    } = string.Empty;
}

public sealed record TaskFactPayload : BriefingFactCapabilityPayload;

public sealed record ApprovalFactPayload : BriefingFactCapabilityPayload;

public sealed record DocumentFactPayload : BriefingFactCapabilityPayload
{
    public string DocumentName
    {
        get;
        init;
    } = string.Empty;
}

public sealed record FinanceFactPayload : BriefingFactCapabilityPayload
{
    /// <summary>
    /// Null means no amount was found, which differs from an amount of zero.
    /// </summary>
    public decimal? Amount
    {
        get;
        init;
    }

    /// <summary>
    /// Empty when unknown; read it only together with Amount.
    /// </summary>
    public string Currency
    {
        get;
        init;
    } = string.Empty;

    public string Reference
    {
        get;
        init;
    } = string.Empty;
}

public sealed record PurchaseFactPayload : BriefingFactCapabilityPayload
{
    public string OrderReference
    {
        get;
        init;
    } = string.Empty;
}

public sealed record ShipmentFactPayload : BriefingFactCapabilityPayload
{
    public string Carrier
    {
        get;
        init;
    } = string.Empty;

    public string TrackingNumber
    {
        get;
        init;
    } = string.Empty;
}
