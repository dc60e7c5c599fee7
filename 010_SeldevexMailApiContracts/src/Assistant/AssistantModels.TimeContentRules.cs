using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.Api.Contracts.Assistant;

/// <summary>
/// Time intent draft. <c>start</c>/<c>end</c> are unresolved expressions; the remaining fields
/// describe time that cannot be pinned to a single instant.
/// </summary>
public sealed record AssistantTime(
    [property: JsonPropertyName("start")] string? Start = null,
    [property: JsonPropertyName("end")] string? End = null,
    [property: JsonPropertyName("allDay")] bool AllDay = false,
    [property: JsonPropertyName("dir")] string? Dir = null,
    [property: JsonPropertyName("partOfDay")] string? PartOfDay = null,
    [property: JsonPropertyName("vague")] string? Vague = null,
    [property: JsonPropertyName("relTo")] string? RelTo = null,
    [property: JsonPropertyName("offsetMinutes")] int? OffsetMinutes = null,
    [property: JsonPropertyName("recurrence")] string? Recurrence = null,
    [property: JsonPropertyName("tzOrCity")] string? TzOrCity = null,
    [property: JsonPropertyName("assumed")] List<string>? Assumed = null);

/// <summary>
/// Content draft: the text itself plus the instructions that shape it.
/// </summary>
public sealed record AssistantContent(
    [property: JsonPropertyName("mode")] string? Mode = null,
    [property: JsonPropertyName("text")] string? Text = null,
    [property: JsonPropertyName("points")] List<string>? Points = null,
    [property: JsonPropertyName("tone")] string? Tone = null,
    [property: JsonPropertyName("language")] string? Language = null,
    [property: JsonPropertyName("length")] string? Length = null,
    [property: JsonPropertyName("urgency")] string? Urgency = null,
    [property: JsonPropertyName("attachments")] List<string>? Attachments = null,
    [property: JsonPropertyName("send")] string? Send = null);

/// <summary>
/// Alternative person reference with the way it was matched and its confidence.
/// </summary>
public sealed record AssistantRefAlternative(
    [property: JsonPropertyName("by")] string By,
    [property: JsonPropertyName("norm")] string Norm,
    [property: JsonPropertyName("conf")] double Conf);

// ===== Maintenance — rule =====

/// <summary>
/// Proposed mailbox rule. Limits: <see cref="MaxConditions"/> conditions, <see cref="MaxActions"/> actions.
/// </summary>
public sealed record AssistantRule(
    [property: JsonPropertyName("match")] string Match,
    [property: JsonPropertyName("conditions")] List<AssistantRuleCondition> Conditions,
    [property: JsonPropertyName("actions")] List<AssistantRuleAction> Actions)
{
    /// <summary>
    /// Only declared here; nothing in this record checks list sizes, so code that builds or accepts
    /// a rule must compare Conditions.Count against this itself. An empty list passes the limit
    /// too.
    /// </summary>
    public const int MaxConditions = 8;
    /// <summary>
    /// Same as MaxConditions: a ceiling on Actions.Count that the record states but does not
    /// enforce. Six actions still deserialize.
    /// </summary>
    public const int MaxActions = 5;
}

/// <summary>
/// One test within a rule. Field and Op are required by the constructor, while Value and Ref
/// default to null, so a condition may carry a literal value, a reference, both or neither.
/// System.Text.Json fills omitted "value" and "ref" with null, so consumers must handle both being
/// absent.
/// </summary>
public sealed record AssistantRuleCondition(
    [property: JsonPropertyName("field")] string Field,
    [property: JsonPropertyName("op")] string Op,
    [property: JsonPropertyName("value")] string? Value = null,
    [property: JsonPropertyName("ref")] string? Ref = null);

/// <summary>
/// One action of a rule; Folder is the ref id of the target folder of a move.
/// </summary>
public sealed record AssistantRuleAction(
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("folder")] string? Folder = null);
