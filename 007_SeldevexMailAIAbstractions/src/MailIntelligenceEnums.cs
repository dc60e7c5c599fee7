using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// The name attributes fix the JSON strings, so members can be renamed in C# without changing the
/// output.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<MailIntelligenceStage>))]
public enum MailIntelligenceStage
{
    [JsonStringEnumMemberName("classification")]
    Classification,

    [JsonStringEnumMemberName("enrichment")]
    Enrichment
}

/// <summary>
/// Serialized as the lowercase names below; a new label needs its own name attribute or it is
/// written with its C# name.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<MailSmartLabel>))]
public enum MailSmartLabel
{
    [JsonStringEnumMemberName("important")]
    Important,

    [JsonStringEnumMemberName("action")]
    Action,

    [JsonStringEnumMemberName("finance")]
    Finance,

    [JsonStringEnumMemberName("travel")]
    Travel,

    [JsonStringEnumMemberName("social")]
    Social,

    [JsonStringEnumMemberName("newsletter")]
    Newsletter,

    [JsonStringEnumMemberName("receipt")]
    Receipt,

    [JsonStringEnumMemberName("security")]
    Security,

    [JsonStringEnumMemberName("shipping")]
    Shipping
}

/// <summary>
/// Written by name, so JSON never depends on this order; comparisons on the underlying values still
/// do.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<MailPriority>))]
public enum MailPriority
{
    [JsonStringEnumMemberName("low")]
    Low,

    [JsonStringEnumMemberName("normal")]
    Normal,

    [JsonStringEnumMemberName("high")]
    High,

    [JsonStringEnumMemberName("urgent")]
    Urgent
}
