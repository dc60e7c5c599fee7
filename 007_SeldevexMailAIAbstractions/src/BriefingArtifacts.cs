using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// The lowercase names in these attributes are the wire form; changing one breaks stored data and
/// any model output parsed against it.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<DailyBriefingSection>))]
public enum DailyBriefingSection
{
    [JsonStringEnumMemberName("deadlines")]
    Deadlines,
    [JsonStringEnumMemberName("important")]
    Important,
    [JsonStringEnumMemberName("actions")]
    Actions,
    [JsonStringEnumMemberName("updates")]
    Updates
}

[JsonConverter(typeof(JsonStringEnumConverter<BookingKind>))]
public enum BookingKind
{
    [JsonStringEnumMemberName("flight")]
    Flight,
    [JsonStringEnumMemberName("hotel")]
    Hotel,
    [JsonStringEnumMemberName("train")]
    Train,
    [JsonStringEnumMemberName("car")]
    Car,
    [JsonStringEnumMemberName("restaurant")]
    Restaurant,
    [JsonStringEnumMemberName("other")]
    Other
}

/// <summary>
/// Category uses its own converter rather than the stock string-enum one, so the member names below
/// are not guaranteed to be the only accepted forms.
/// </summary>
[JsonConverter(typeof(BriefingFactCategoryJsonConverter))]
public enum BriefingFactCategory
{
    [JsonStringEnumMemberName("information")]
    Information,
    [JsonStringEnumMemberName("actionRequired")]
    ActionRequired,
    [JsonStringEnumMemberName("waiting")]
    Waiting,
    [JsonStringEnumMemberName("security")]
    Security,
    [JsonStringEnumMemberName("finance")]
    Finance,
    [JsonStringEnumMemberName("travel")]
    Travel,
    [JsonStringEnumMemberName("personal")]
    Personal,
    [JsonStringEnumMemberName("other")]
    Other
}

/// <summary>
/// No member-name attributes here, so statuses serialize as their C# names; renaming a member
/// changes the stored and exchanged JSON.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<BriefingStatus>))]
public enum BriefingStatus
{
    Informational,
    ActionRequired,
    AwaitingMyReply,
    AwaitingOthers,
    Scheduled,
    InProgress,
    Completed,
    Updated,
    Cancelled,
    Expired
}

[JsonConverter(typeof(JsonStringEnumConverter<DeadlineKind>))]
public enum DeadlineKind
{
    /// <summary>
    /// None and Unknown come first so the default enum value means "no deadline" or "unknown
    /// precision" rather than a real kind.
    /// </summary>
    [JsonStringEnumMemberName("none")]
    None,
    [JsonStringEnumMemberName("reply")]
    Reply,
    [JsonStringEnumMemberName("payment")]
    Payment,
    [JsonStringEnumMemberName("appointment")]
    Appointment,
    [JsonStringEnumMemberName("renewal")]
    Renewal,
    [JsonStringEnumMemberName("travel")]
    Travel,
    [JsonStringEnumMemberName("submission")]
    Submission,
    [JsonStringEnumMemberName("cancellation")]
    Cancellation,
    [JsonStringEnumMemberName("other")]
    Other
}

[JsonConverter(typeof(JsonStringEnumConverter<DeadlinePrecision>))]
public enum DeadlinePrecision
{
    /// <summary>
    /// Precision says how much of a deadline value to trust: a month-precision deadline must not be
    /// shown as an exact date.
    /// </summary>
    [JsonStringEnumMemberName("unknown")]
    Unknown,
    [JsonStringEnumMemberName("dateTime")]
    DateTime,
    [JsonStringEnumMemberName("date")]
    Date,
    [JsonStringEnumMemberName("month")]
    Month,
    [JsonStringEnumMemberName("range")]
    Range
}

[JsonConverter(typeof(JsonStringEnumConverter<DeadlineAction>))]
public enum DeadlineAction
{
    [JsonStringEnumMemberName("none")]
    None,
    [JsonStringEnumMemberName("review")]
    Review,
    [JsonStringEnumMemberName("reply")]
    Reply,
    [JsonStringEnumMemberName("pay")]
    Pay,
    [JsonStringEnumMemberName("schedule")]
    Schedule,
    [JsonStringEnumMemberName("confirm")]
    Confirm,
    [JsonStringEnumMemberName("submit")]
    Submit,
    [JsonStringEnumMemberName("cancel")]
    Cancel,
    [JsonStringEnumMemberName("followUp")]
    FollowUp
}
