using System.Text.Json;
using Seldevex.Mail.AI.Abstractions;

namespace Seldevex.Mail.AI.Abstractions.Tests;

public class ContractTests
{
    [Fact]
    public void RemoteMessageId_prefixes_the_provider_and_base64url_encodes_the_id()
    {
        Assert.Equal("gmail:v1:YWJj", RemoteMessageId.ForGmail("abc"));
        Assert.Equal("outlook:v1:Pz8-", RemoteMessageId.ForOutlook("??>"));
        Assert.Equal("imap:v1:SU5CT1g:7:42", RemoteMessageId.ForImap("INBOX", 7, 42));
        Assert.Throws<ArgumentException>(() => RemoteMessageId.ForGmail(" "));
    }

    [Fact]
    public void Id_maps_round_trip_and_reject_unknown_values()
    {
        Assert.True(IntelligenceCapabilityIds.TryParse(IntelligenceCapabilityIds.GetStorageId(IntelligenceCapability.SuggestedReplies), out var capability));
        Assert.Equal(IntelligenceCapability.SuggestedReplies, capability);
        Assert.False(IntelligenceCapabilityIds.TryParse("SmartLabels", out _));
        Assert.Equal("paymentDue", SmartActionKindIds.Get(SmartActionKind.PaymentDue));
        Assert.Equal("enrichment", MailIntelligenceStageIds.Get(MailIntelligenceStage.Enrichment));
        Assert.Throws<ArgumentOutOfRangeException>(() => SmartActionKindIds.Get((SmartActionKind)99));
        Assert.Throws<ArgumentOutOfRangeException>(() => MailIntelligenceStageIds.Get((MailIntelligenceStage)99));
    }

    [Fact]
    public void DecisionResult_returns_answers_of_the_asked_shape_and_throws_otherwise()
    {
        var result = new DecisionResult(new Dictionary<string, DecisionAnswer>
        {
            ["spam"] = new BooleanAnswer(0.9),
            ["tone"] = new ChoiceAnswer("formal", new Dictionary<string, double> { ["formal"] = 0.7 }, 0.7),
        }, null, null, null, null, null);

        Assert.Equal(0.9, result.RequireBoolean("spam"));
        Assert.Equal("formal", result.RequireChoice("tone").Choice);
        Assert.Throws<DecisionResponseException>(() => result.RequireBoolean("tone"));
        Assert.Throws<DecisionResponseException>(() => result.RequireChoice("spam"));
        Assert.Throws<DecisionResponseException>(() => result.RequireBoolean("missing"));
    }

    [Theory]
    [InlineData(0, 10)]
    [InlineData(1, 0)]
    [InlineData(1, MailContentProfile.MaximumContentBytes + 1)]
    public void MailContentProfile_Validate_rejects_out_of_range_values(int version, int maxBytes)
    {
        MailContentProfile.Default.Validate();
        new MailContentProfile(1, MailContentProfile.MaximumContentBytes).Validate();
        Assert.Throws<ArgumentOutOfRangeException>(() => new MailContentProfile(version, maxBytes).Validate());
    }

    [Fact]
    public void BriefingFactCategoryJsonConverter_reads_wire_names_and_the_legacy_deadline()
    {
        Assert.Equal("\"actionRequired\"", JsonSerializer.Serialize(BriefingFactCategory.ActionRequired));
        Assert.Equal(BriefingFactCategory.Waiting, JsonSerializer.Deserialize<BriefingFactCategory>("\"waiting\""));
        Assert.Equal(BriefingFactCategory.Other, JsonSerializer.Deserialize<BriefingFactCategory>("\"deadline\""));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<BriefingFactCategory>("\"Waiting\""));
    }

    [Theory]
    [InlineData("1.5", 1_500_000_000L)]
    [InlineData("0.0000000001", 1L)]
    [InlineData("0", 0L)]
    public void AiCost_ToNanoUsd_rounds_up_to_whole_nano_dollars(string usd, long expected)
        => Assert.Equal(expected, new AiCost(decimal.Parse(usd, System.Globalization.CultureInfo.InvariantCulture)).ToNanoUsd());
}
