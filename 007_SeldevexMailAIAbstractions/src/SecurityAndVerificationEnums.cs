using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Unknown is the first member and so the default value of an unset field.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<VerificationCodePurpose>))]
public enum VerificationCodePurpose
{
    Unknown,
    SignIn,
    AccountVerification,
    PasswordReset,
    PaymentConfirmation,
    TransactionApproval
}

/// <summary>
/// Unknown is the default when no precision is set; names are written verbatim, so renames break
/// stored JSON.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<TemporalPrecision>))]
public enum TemporalPrecision
{
    Unknown,
    ExactDateTime,
    Date,
    Month,
    Approximate
}

/// <summary>
/// The name attributes fix the JSON strings; Task is a member name here and resolves to this enum
/// inside the type.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<SmartActionKind>))]
public enum SmartActionKind
{
    [JsonStringEnumMemberName("oneTimeCode")]
    OneTimeCode,
    [JsonStringEnumMemberName("calendarEvent")]
    CalendarEvent,
    [JsonStringEnumMemberName("shipment")]
    Shipment,
    [JsonStringEnumMemberName("paymentDue")]
    PaymentDue,
    [JsonStringEnumMemberName("booking")]
    Booking,
    [JsonStringEnumMemberName("order")]
    Order,
    [JsonStringEnumMemberName("task")]
    Task,
    [JsonStringEnumMemberName("suggestedReply")]
    SuggestedReply,
    [JsonStringEnumMemberName("followUp")]
    FollowUp,
    [JsonStringEnumMemberName("securityNotice")]
    SecurityNotice
}

/// <summary>
/// Written as the lowercase names below; reading a string not listed fails with the converter.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<SuggestedReplyIntent>))]
public enum SuggestedReplyIntent
{
    [JsonStringEnumMemberName("accept")]
    Accept,
    [JsonStringEnumMemberName("decline")]
    Decline,
    [JsonStringEnumMemberName("acknowledge")]
    Acknowledge,
    [JsonStringEnumMemberName("ask")]
    Ask
}

/// <summary>
/// Other is written as "other"; changing any name string breaks previously written JSON.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<SecurityEventKind>))]
public enum SecurityEventKind
{
    [JsonStringEnumMemberName("newSignIn")]
    NewSignIn,
    [JsonStringEnumMemberName("passwordChanged")]
    PasswordChanged,
    [JsonStringEnumMemberName("suspiciousActivity")]
    SuspiciousActivity,
    [JsonStringEnumMemberName("recoveryChanged")]
    RecoveryChanged,
    [JsonStringEnumMemberName("other")]
    Other
}
