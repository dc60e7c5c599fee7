using System.Text.Json;
using Seldevex.Mail.AI.Abstractions;
using Seldevex.Mail.Api.Contracts.Assistant;
using Seldevex.Mail.Api.Contracts.Common;
using Seldevex.Mail.Contracts.Intelligence;

namespace Seldevex.Mail.Api.Contracts.Tests;

public class ContractsTests
{
    [Fact]
    public void AssistantActionCatalog_finds_actions_case_sensitively_with_their_shared_arguments()
    {
        var move = AssistantActionCatalog.Find("MoveToFolder");
        Assert.Equal("mail", move.Family);
        Assert.Equal(["account", "folder", "sender", "recipient", "period", "destination"], move.Args);
        Assert.Null(AssistantActionCatalog.Find("movetofolder"));
        Assert.Null(AssistantActionCatalog.Find(null));
        Assert.False(AssistantActionCatalog.IsKnown("Nope"));
        Assert.True(AssistantActionCatalog.IsFind("FindEvents"));
        Assert.False(AssistantActionCatalog.IsFind("Archive"));
    }

    [Fact]
    public void AssistantStep_reads_refs_and_literals_of_named_arguments()
    {
        var step = new AssistantStep(1, "MoveToFolder", null, null, "all", false, null,
            [new AssistantArg("sender", Ref: "r1"), new AssistantArg("recipient", Refs: ["r2", "r3"]), new AssistantArg("destination", Value: "Receipts")],
            1, null, null);

        Assert.Equal(["r1"], step.RefIds("sender"));
        Assert.Equal(["r2", "r3"], step.RefIds("recipient"));
        Assert.Equal("r2", step.RefId("recipient"));
        Assert.Empty(step.RefIds("folder"));
        Assert.Equal("Receipts", step.Literal("destination"));
        Assert.Null(step.Literal("sender"));
        Assert.Null(step.Arg("Destination"));
    }

    [Theory]
    [InlineData("all", true)]
    [InlineData("superlative:latest", true)]
    [InlineData("count:3", true)]
    [InlineData("ordinal:2", true)]
    [InlineData("count:0", false)]
    [InlineData("ordinal:x", false)]
    [InlineData("some", false)]
    [InlineData(null, false)]
    public void AssistantScopes_IsKnown_accepts_fixed_scopes_and_positive_counts(string? scope, bool known)
        => Assert.Equal(known, AssistantScopes.IsKnown(scope!));

    [Fact]
    public void Stage_ids_parse_exactly_and_round_trip()
    {
        Assert.True(MailIntelligenceStages.TryParse(MailIntelligenceStages.ToId(MailIntelligenceStage.Enrichment), out var stage));
        Assert.Equal(MailIntelligenceStage.Enrichment, stage);
        Assert.False(MailIntelligenceStages.TryParse("Classification", out _));
        Assert.False(MailIntelligenceStages.TryParse(null, out _));
        Assert.True(MailIntelligenceFormatVersions.IsSupported(2));
        Assert.False(MailIntelligenceFormatVersions.IsSupported(3));
    }

    [Fact]
    public void Server_frames_round_trip_through_AssistantJsonContext()
    {
        string ready = JsonSerializer.Serialize(AssistantServerFrame.Ready(TranscriptionMode.Streaming), AssistantJsonContext.Default.AssistantServerFrame);
        Assert.Equal("{\"type\":\"ready\",\"transcriptionMode\":\"Streaming\"}", ready);

        var reading = AssistantReading.Refused("outOfScope", "I can't do that.");
        var frame = AssistantServerFrame.ReadingResult(reading, new AssistantMetrics(120, 300, 50, 20, 0, 99));
        var back = JsonSerializer.Deserialize(JsonSerializer.Serialize(frame, AssistantJsonContext.Default.AssistantServerFrame),
            AssistantJsonContext.Default.AssistantServerFrame)!;

        Assert.Equal("reading", back.Type);
        Assert.Equal("outOfScope", back.Reading!.Refusal.Reason);
        Assert.Equal("I can't do that.", back.Reading.Refusal.Say);
        Assert.Empty(back.Reading.Steps);
        Assert.Equal(99, back.Metrics!.QuotaRemaining);
        Assert.Null(back.Code);
    }

    [Fact]
    public void Client_frame_carries_the_read_request()
    {
        var request = new AssistantReadRequest("archive these", AssistantInputKind.Spoken,
            new AssistantClock(new DateTime(2026, 12, 1, 9, 30, 0), "Europe/Berlin"),
            Selection: new AssistantSelection(AssistantSelectionKind.Message, 3, [AssistantSelectionFlags.Unread]));
        string json = JsonSerializer.Serialize(new AssistantClientFrame(AssistantFrameTypes.Start, request), AssistantJsonContext.Default.AssistantClientFrame);
        Assert.Contains("\"input\":\"spoken\"", json);

        var back = JsonSerializer.Deserialize(json, AssistantJsonContext.Default.AssistantClientFrame)!;
        Assert.Equal(AssistantSelectionKind.Message, back.Request.Selection!.Kind);
        Assert.Equal(["unread"], back.Request.Selection.Flags);
        Assert.Equal("Europe/Berlin", back.Request.Clock.TimeZoneId);
    }

    [Fact]
    public void AssistantReading_Ref_resolves_ids_against_its_refs()
    {
        var reading = AssistantReading.Refused("other") with { Refs = [new AssistantRef("r1", "person", "name", "Anna", "anna")] };
        Assert.Equal("Anna", reading.Ref("r1").Text);
        Assert.Null(reading.Ref("r2"));
        Assert.Null(reading.Ref(null));
    }

    [Fact]
    public void ApiEnvelope_and_usage_lookup()
    {
        var failed = ApiEnvelope<int>.Failure("quota_exceeded", message: "No allowance left");
        Assert.False(failed.IsSuccess);
        Assert.Equal("quota_exceeded", failed.ErrorCode);
        Assert.Equal(5, ApiEnvelope<int>.Success(5).Result);

        var usage = new AiUsageStatusDto
        {
            EntitlementStatus = "active",
            IsExhausted = false,
            Buckets = [new AiQuotaBucketDto("voice", 12, 10), new AiQuotaBucketDto("voice", 1, 10)],
        };
        Assert.Equal(0, usage.Find("voice")!.Remaining);
        Assert.True(usage.Find("voice")!.IsExhausted);
        Assert.Null(usage.Find("Voice"));
    }
}
