/*
 * Tests the intelligence capability engine, which wraps a capability's payload in a stored
 * artifact as JSON and reads it back. CreateArtifact and DeserializePayload are checked for
 * keeping subtype information and for refusing mismatched, unknown, deleted or wrongly versioned
 * artifacts. CreateSynchronizationArtifacts turns one message's generated output into artifacts
 * for the requested synchronization capabilities. ProjectMessages folds many artifacts into one
 * view per message, using the newest revision of each capability. Definition lookups are checked
 * both by enum value and by storage id.
 */
using System.Text.Json;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.Abstractions.Tests;

public class CapabilityEngineTests
{
    /// <summary>
    /// A fixed instant is passed to every artifact-creating call, so results do not depend on the
    /// clock.
    /// </summary>
    private static readonly DateTimeOffset At = new(2026, 12, 1, 9, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// A meeting fact whose primary action and temporal reference are both subtypes of polymorphic
    /// bases, used to check that type information survives serialization.
    /// </summary>
    private static MeetingFactPayload Fact() => new()
    {
        BriefingId = Guid.NewGuid(),
        Kind = MessageKind.Question,
        Status = BriefingStatus.Scheduled,
        Location = "Room 4",
        PrimaryAction = new AddToCalendarActionPayload { TemporalReferenceIndex = 0 },
        TemporalReferences =
        [
            new EventTemporalPayload(new TemporalPointPayload(new DateOnly(2026, 12, 3), new TimeOnly(10, 0), null, "Europe/Berlin", null, TemporalPrecision.ExactDateTime), null) { Confidence = 0.8 }
        ]
    };

    [Fact]
    public void CreateArtifact_then_DeserializePayload_keeps_the_polymorphic_payload()
    {
        var fact = Fact();
        // The generic argument is the capability's base payload type, while the value passed is a
        // MeetingFactPayload.
        var artifact = IntelligenceCapabilityEngine.CreateArtifact<BriefingFactCapabilityPayload>(
            IntelligenceCapability.BriefingFact, "m1", "hash", fact, 3, At);

        Assert.Equal("briefingFact", artifact.CapabilityId);
        // The stored schema version is 2 although 3 is passed, so that argument is not the schema
        // version. The serialized payload carries "category": "meeting" as its type marker.
        Assert.Equal(2, artifact.PayloadSchemaVersion);
        Assert.Equal("meeting", artifact.Payload.GetProperty("category").GetString());

        // Reading back as the base type yields the MeetingFactPayload, with its nested action and
        // temporal reference restored as their subtypes and the confidence kept.
        var read = Assert.IsType<MeetingFactPayload>(IntelligenceCapabilityEngine.DeserializePayload<BriefingFactCapabilityPayload>(artifact));
        Assert.Equal("Room 4", read.Location);
        Assert.Equal(0, Assert.IsType<AddToCalendarActionPayload>(read.PrimaryAction).TemporalReferenceIndex);
        var when = Assert.IsType<EventTemporalPayload>(Assert.Single(read.TemporalReferences));
        Assert.Equal(new TimeOnly(10, 0), when.Start.LocalTime);
        Assert.Equal(0.8, when.Confidence);
    }

    /// <summary>
    /// A SmartLabels payload passed for the BriefingHeadline capability throws ArgumentException.
    /// </summary>
    [Fact]
    public void CreateArtifact_rejects_a_payload_of_another_capability()
        => Assert.Throws<ArgumentException>(() => IntelligenceCapabilityEngine.CreateArtifact(
            IntelligenceCapability.BriefingHeadline, "m1", "h", new SmartLabelsCapabilityPayload([MailSmartLabel.Travel]), 1, At));

    /// <summary>
    /// Each row gives a capability id, a deleted flag, a schema version and the expected exception.
    /// An unknown id, or a smartLabels schema other than 1, throws NotSupportedException, while a
    /// deleted artifact throws InvalidOperationException.
    /// </summary>
    public static TheoryData<string, bool, int, Type> Unreadable => new()
    {
        { "unknownCapability", false, 1, typeof(NotSupportedException) },
        { "smartLabels", true, 1, typeof(InvalidOperationException) },
        { "smartLabels", false, 2, typeof(NotSupportedException) },
        { "smartLabels", false, 0, typeof(NotSupportedException) },
    };

    [Theory]
    [MemberData(nameof(Unreadable))]
    public void DeserializePayload_rejects_unknown_deleted_and_unsupported_schema(string capabilityId, bool deleted, int schema, Type expected)
    {
        var artifact = Artifact("m1", capabilityId, revision: 1, deleted, schema, new SmartLabelsCapabilityPayload([MailSmartLabel.Finance]));
        Assert.Throws(expected, () => IntelligenceCapabilityEngine.DeserializePayload<SmartLabelsCapabilityPayload>(artifact));
    }

    [Fact]
    public void CreateSynchronizationArtifacts_creates_the_requested_synchronization_capabilities_in_order()
    {
        // The generated output holds labels, a briefing fact and a headline, but only two of them
        // are requested below.
        var generated = new GeneratedMessageIntelligence("m1", new SmartLabelsCapabilityPayload([MailSmartLabel.Important]), Fact(),
            new BriefingHeadlineCapabilityPayload(Guid.NewGuid(), "Meeting on Thursday"));

        // The HashSet lists the headline first, yet the artifacts come back as smartLabels then
        // briefingHeadline, so the engine sets the order, not the request.
        var artifacts = IntelligenceCapabilityEngine.CreateSynchronizationArtifacts(generated, "h",
            new HashSet<IntelligenceCapability> { IntelligenceCapability.BriefingHeadline, IntelligenceCapability.SmartLabels }, 1, At);

        Assert.Equal(["smartLabels", "briefingHeadline"], artifacts.Select(a => a.CapabilityId));
    }

    [Fact]
    public void CreateSynchronizationArtifacts_rejects_on_demand_capabilities_and_missing_output()
    {
        // All outputs are null. Requesting the on-demand SuggestedReplies fails with
        // ArgumentException, and requesting SmartLabels with no labels output fails with
        // JsonException.
        var generated = new GeneratedMessageIntelligence("m1", null, null, null);
        Assert.Throws<ArgumentException>(() => IntelligenceCapabilityEngine.CreateSynchronizationArtifacts(generated, "h",
            new HashSet<IntelligenceCapability> { IntelligenceCapability.SuggestedReplies }, 1, At));
        Assert.Throws<JsonException>(() => IntelligenceCapabilityEngine.CreateSynchronizationArtifacts(generated, "h",
            new HashSet<IntelligenceCapability> { IntelligenceCapability.SmartLabels }, 1, At));
    }

    [Fact]
    public void ProjectMessages_takes_the_latest_revision_and_skips_deleted_and_unknown_artifacts()
    {
        // m1 has two smartLabels revisions, and revision 2 wins. Its suggestedReplies revision 1
        // is deleted and outranks revision 0, so the message ends up with no replies. "retired" is
        // not a known id and is skipped. Messages come out as m1 then m2, even though m2 is listed
        // first.
        var messages = IntelligenceCapabilityEngine.ProjectMessages(
        [
            Artifact("m2", "smartLabels", 1, false, 1, new SmartLabelsCapabilityPayload([MailSmartLabel.Social])),
            Artifact("m1", "smartLabels", 1, false, 1, new SmartLabelsCapabilityPayload([MailSmartLabel.Social])),
            Artifact("m1", "smartLabels", 2, false, 1, new SmartLabelsCapabilityPayload([MailSmartLabel.Receipt])),
            Artifact("m1", "suggestedReplies", 0, false, 1, new SuggestedRepliesCapabilityPayload([])),
            Artifact("m1", "suggestedReplies", 1, true, 1, new SuggestedRepliesCapabilityPayload([])),
            Artifact("m1", "retired", 1, false, 1, new SmartLabelsCapabilityPayload([])),
        ]);

        Assert.Equal(["m1", "m2"], messages.Select(m => m.RemoteMessageId));
        Assert.Equal([MailSmartLabel.Receipt], messages[0].SmartLabels!.Labels);
        Assert.Null(messages[0].SuggestedReplies);
    }

    [Fact]
    public void GetDefinition_and_TryGetDefinition_know_only_registered_capabilities()
    {
        // Lookup by storage id is case sensitive: "briefingHeadline" is found but
        // "BriefingHeadline" is not. An undefined enum value throws ArgumentOutOfRangeException.
        Assert.Equal(IntelligenceCapabilityTrigger.OnDemand, IntelligenceCapabilityEngine.GetDefinition(IntelligenceCapability.SimilarMessages).Trigger);
        Assert.True(IntelligenceCapabilityEngine.TryGetDefinition("briefingHeadline", out var headline));
        Assert.Equal(typeof(BriefingHeadlineCapabilityPayload), headline.PayloadType);
        Assert.False(IntelligenceCapabilityEngine.TryGetDefinition("BriefingHeadline", out _));
        Assert.Throws<ArgumentOutOfRangeException>(() => IntelligenceCapabilityEngine.GetDefinition((IntelligenceCapability)99));
    }

    /// <summary>
    /// Builds an artifact by hand, serializing the payload with System.Text.Json web defaults,
    /// which give camelCase property names.
    /// </summary>
    private static IntelligenceArtifact Artifact<T>(string id, string capabilityId, long revision, bool deleted, int schema, T payload) => new()
    {
        RemoteMessageId = id,
        ContentHash = "h",
        CapabilityId = capabilityId,
        GenerationVersion = 1,
        PayloadSchemaVersion = schema,
        ArtifactRevision = revision,
        IsDeleted = deleted,
        Payload = JsonSerializer.SerializeToElement(payload, new JsonSerializerOptions(JsonSerializerDefaults.Web)),
    };
}
