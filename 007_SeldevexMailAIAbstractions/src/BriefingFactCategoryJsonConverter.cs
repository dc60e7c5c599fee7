/*
 * Converts BriefingFactCategory values to and from camel-cased JSON strings through explicit
 * tables, not enum names or numbers. Reading accepts both "deadline" and "other" as Other, while
 * writing Other emits "other", so a read-then-write round trip turns "deadline" into "other".
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Seldevex.Mail.AI.Abstractions;

/// <summary>
/// Maps briefing categories to their wire names; the legacy "deadline" value reads as other.
/// </summary>
public sealed class BriefingFactCategoryJsonConverter : JsonConverter<BriefingFactCategory>
{
    /// <summary>
    /// Any string outside the table, including a JSON null (GetString returns null), throws
    /// JsonException. A non-string token makes GetString itself throw.
    /// </summary>
    public override BriefingFactCategory Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => reader.GetString() switch
        {
            "information" => BriefingFactCategory.Information,
            "actionRequired" => BriefingFactCategory.ActionRequired,
            "waiting" => BriefingFactCategory.Waiting,
            "security" => BriefingFactCategory.Security,
            "finance" => BriefingFactCategory.Finance,
            "travel" => BriefingFactCategory.Travel,
            "personal" => BriefingFactCategory.Personal,
            "deadline" => BriefingFactCategory.Other,
            "other" => BriefingFactCategory.Other,
            var unknown => throw new JsonException($"Unknown briefing category '{unknown}'.")
        };

    /// <summary>
    /// Values outside the declared members, such as an integer cast to the enum, throw instead of
    /// being written as a number.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, BriefingFactCategory value, JsonSerializerOptions options)
        => writer.WriteStringValue(value switch
        {
            BriefingFactCategory.Information => "information",
            BriefingFactCategory.ActionRequired => "actionRequired",
            BriefingFactCategory.Waiting => "waiting",
            BriefingFactCategory.Security => "security",
            BriefingFactCategory.Finance => "finance",
            BriefingFactCategory.Travel => "travel",
            BriefingFactCategory.Personal => "personal",
            BriefingFactCategory.Other => "other",
            _ => throw new ArgumentOutOfRangeException(nameof(value))
        });
}
