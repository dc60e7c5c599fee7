using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

public sealed record MailClassificationSignals(
    IReadOnlyDictionary<MailSmartLabel, double> LabelProbabilities,
    double BriefingProbability,
    IReadOnlyDictionary<MailPriority, double> PriorityProbabilities,
    IReadOnlyDictionary<SmartActionKind, double> HintProbabilities)
{
    /// <summary>
    /// Shared instance with no probabilities and a briefing probability of 0, for use when no
    /// classification signals exist.
    /// </summary>
    public static MailClassificationSignals Empty { get; } = new(
        new Dictionary<MailSmartLabel, double>(),
        BriefingProbability: 0,
        new Dictionary<MailPriority, double>(),
        new Dictionary<SmartActionKind, double>());
}

public sealed record MailClassificationArtifact(
    MailArtifactIdentity Identity,
    IReadOnlyList<MailSmartLabel> Labels,
    MailPriority Priority,
    bool IncludeInBriefing,
    IReadOnlyList<SmartActionKind> Hints,
    DateTimeOffset CompletedUtc,
    MailClassificationSignals Signals);

public sealed record MailEnrichmentArtifact(
    MailArtifactIdentity Identity,
    string? Headline,
    string? Summary,
    IReadOnlyList<MailSmartAction> Actions,
    DateTimeOffset CompletedUtc);

/// <summary>
/// Serialized actions carry a "kind" tag such as "oneTimeCode". Renaming a tag breaks reading
/// previously stored JSON.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(OneTimeCodeAction), "oneTimeCode")]
[JsonDerivedType(typeof(CalendarEventAction), "calendarEvent")]
[JsonDerivedType(typeof(ShipmentAction), "shipment")]
[JsonDerivedType(typeof(PaymentDueAction), "paymentDue")]
[JsonDerivedType(typeof(BookingAction), "booking")]
[JsonDerivedType(typeof(OrderAction), "order")]
[JsonDerivedType(typeof(TaskAction), "task")]
[JsonDerivedType(typeof(SuggestedReplyAction), "suggestedReply")]
[JsonDerivedType(typeof(FollowUpAction), "followUp")]
[JsonDerivedType(typeof(SecurityNoticeAction), "securityNotice")]
public abstract record MailSmartAction(string Evidence)
{
    /// <summary>
    /// Kind is computed from the runtime type and ignored by JSON, so it never conflicts with the
    /// "kind" discriminator. A new subtype must be added both to this switch and to the
    /// JsonDerivedType list, or it throws here or fails to round-trip.
    /// </summary>
    [JsonIgnore]
    public SmartActionKind Kind => this switch
    {
        OneTimeCodeAction => SmartActionKind.OneTimeCode,
        CalendarEventAction => SmartActionKind.CalendarEvent,
        ShipmentAction => SmartActionKind.Shipment,
        PaymentDueAction => SmartActionKind.PaymentDue,
        BookingAction => SmartActionKind.Booking,
        OrderAction => SmartActionKind.Order,
        TaskAction => SmartActionKind.Task,
        SuggestedReplyAction => SmartActionKind.SuggestedReply,
        FollowUpAction => SmartActionKind.FollowUp,
        SecurityNoticeAction => SmartActionKind.SecurityNotice,
        _ => throw new InvalidOperationException($"Unknown smart action {GetType().Name}.")
    };
}

/// <summary>
/// ExpiresInMinutes and Purpose are null when not extracted. Evidence is passed through to the base
/// record.
/// </summary>
public sealed record OneTimeCodeAction(string Evidence, string Code, string? Purpose, int? ExpiresInMinutes) : MailSmartAction(Evidence);
