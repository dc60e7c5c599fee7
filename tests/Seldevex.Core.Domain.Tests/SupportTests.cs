/*
 * Checks small domain helpers. These are the AI usage view that orders quota buckets and clamps
 * their meters, the offer catalog and coverage selection, and the exception-chain extension. They
 * also cover mail state change flags and push-relay records whose text form must hide secrets.
 * Each test builds its own inputs inline and asserts only on returned values, so the tests share
 * no state and can run in any order.
 */
using System.Collections;
using System.Security.Cryptography;
using Seldevex.Core.Domain.Enums;
using Seldevex.Core.Domain.Extensions;
using Seldevex.Core.Domain.Messaging.UI;
using Seldevex.Core.Domain.Models.Intelligence;
using Seldevex.Core.Domain.Models.PushRelay;
using Seldevex.Mail.Contracts.Intelligence;
using Xunit;

namespace Seldevex.Core.Domain.Tests;

public class SupportTests
{
    /// <summary>
    /// Builds an active status that is not marked exhausted around the given buckets, so any
    /// exhaustion seen in a headline comes from the bucket values and not from this flag.
    /// </summary>
    private static AiUsageStatusDto Usage(params AiQuotaBucketDto[] buckets) => new() { EntitlementStatus = "active", Buckets = buckets, IsExhausted = false };

    [Fact]
    public void Usage_lists_known_buckets_first_with_their_names_and_clamped_meters()
    {
        var items = IntelligenceUsage.Describe(Usage(new AiQuotaBucketDto("custom", 1, 5), new AiQuotaBucketDto("intelligence", 3000, 2500), new AiQuotaBucketDto("voice", 10, 0)));

        // Known buckets come first in a fixed order, voice then intelligence, whatever order they
        // arrive in. The unknown bucket follows them and keeps its raw name as its display name.
        Assert.Equal(["voice", "intelligence", "custom"], items.Select(item => item.Bucket));
        Assert.Equal([Translator.SeldevexIntelligence_UsageBucketVoice, Translator.SeldevexIntelligence_UsageBucketIntelligence, "custom"], items.Select(item => item.DisplayName));
        // The intelligence bucket's first value, 3000, exceeds its second, 2500. The headline
        // still reports 0 remaining, exhausted and 100 percent, so the meter is clamped instead of
        // going negative or past 100.
        var headline = IntelligenceUsage.Headline(Usage(new AiQuotaBucketDto("voice", 1, 2), new AiQuotaBucketDto("intelligence", 3000, 2500)))!;
        Assert.Equal((0, true, 100.0), (headline.Remaining, headline.IsExhausted, headline.Percentage));
        // The voice bucket has 0 as its second value and still yields a percentage of 0 instead of
        // failing.
        Assert.Equal(0, items[0].Percentage);
        Assert.Empty(IntelligenceUsage.Describe(null));
        // The headline comes from the intelligence bucket: with only a voice bucket there is no
        // headline, and a null status describes to an empty list.
        Assert.Null(IntelligenceUsage.Headline(Usage(new AiQuotaBucketDto("voice", 1, 2))));
    }

    [Fact]
    public void Offer_catalog_lists_six_perks_and_coverage_selection_yields_ids_in_inventory_order()
    {
        var perks = IntelligenceOfferCatalog.CreatePerks();
        // The perks come back in a fixed order, and the second perk's title is the labels perk
        // title.
        Assert.Equal(["intelligence", "", "summarize", "translate", "rewrite", "assistant"], perks.Select(perk => perk.Bucket));
        Assert.Equal(Translator.SeldevexIntelligence_Perk_Labels_Title, perks[1].Title);

        var inventory = new IntelligenceCoverageInventory { TotalMessageCount = 4, RemoteMessageIds = ["a", "b", "c", "d"] };
        // Each set bit picks the remote id at the same index, so bits 1 and 3 give b and d. The
        // last argument equals the number of set bits here, and it is 0 for the array with no bits
        // set.
        var selection = new IntelligenceCoverageSelection(inventory, [], new BitArray([false, true, false, true]), 2);
        Assert.Equal(["b", "d"], selection.ToRemoteMessageIds());
        Assert.Empty(new IntelligenceCoverageSelection(inventory, [], new BitArray(4), 0).ToRemoteMessageIds());
    }

    [Fact]
    public void Exception_chain_starts_with_the_exception_itself_and_null_fails_when_enumerated()
    {
        var inner = new InvalidOperationException("inner");
        var outer = new Exception("outer", inner);

        Assert.Equal([outer, inner], outer.GetInnerExceptions());
        // GetInnerExceptions is deferred: calling it on null succeeds, and the
        // ArgumentNullException appears only once the sequence is enumerated.
        var lazy = ((Exception)null!).GetInnerExceptions();
        Assert.Throws<ArgumentNullException>(() => lazy.ToList());
    }

    /// <summary>
    /// A null state means unchanged, while false counts as a change just as true does; when both
    /// are null the result is None.
    /// </summary>
    [Theory]
    [InlineData(false, null, MailCopyChangeFlags.IsRead)]
    [InlineData(null, true, MailCopyChangeFlags.IsFlagged)]
    [InlineData(true, false, MailCopyChangeFlags.IsRead | MailCopyChangeFlags.IsFlagged)]
    [InlineData(null, null, MailCopyChangeFlags.None)]
    public void Mail_state_change_flags_each_changed_state(bool? isRead, bool? isFlagged, MailCopyChangeFlags expected)
        => Assert.Equal(expected, new MailStateChange(Guid.NewGuid(), isRead, isFlagged).ChangedProperties);

    [Fact]
    public void Relay_records_fingerprint_the_public_key_and_keep_secrets_out_of_their_text()
    {
        using var ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        var spki = ecdh.ExportSubjectPublicKeyInfo();
        var key = new PushRelaySocketDeviceKey(ecdh.ExportPkcs8PrivateKey(), Convert.ToBase64String(spki));

        // The fingerprint is the lowercase hex SHA-256 of the SPKI bytes, the same bytes handed to
        // the key in base64.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(spki)), key.PublicKeyFingerprint);
        // The text form of each record must not carry the private key, the access tokens or the
        // password it was built with.
        Assert.DoesNotContain("Pkcs8", key.ToString());
        Assert.DoesNotContain("secret-token", new RelayTokenDto("secret-token", DateTimeOffset.UnixEpoch, "https://relay.example/").ToString());
        Assert.DoesNotContain("secret-token", new PushRelayAccessToken("secret-token", DateTimeOffset.UnixEpoch, new Uri("https://relay.example/"), 10).ToString());
        Assert.DoesNotContain("hunter2", new PushRelayImapCredentials("imap.example.com", 993, "ssl", "bob", "hunter2", "plain").ToString());
    }
}
