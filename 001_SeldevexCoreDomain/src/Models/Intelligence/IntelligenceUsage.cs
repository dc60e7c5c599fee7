namespace Seldevex.Core.Domain.Models.Intelligence;

using System;
using System.Collections.Generic;
using System.Linq;
using Seldevex.Mail.Contracts.Intelligence;

/// <summary>
/// One subscription allowance — a bucket the plan covers, with how much of it has been used this
/// cycle and how large it is. The unit a progress bar reports on.
/// </summary>
public sealed record IntelligenceUsageItem(string Bucket, string DisplayName, int Used, int Limit)
{
    /// <summary>How much of the allowance is left.</summary>
    public int Remaining => Math.Max(Limit - Used, 0);

    /// <summary>
    /// A limit of 0 counts as exhausted even when nothing is used, while Percentage and Remaining
    /// both report 0. Overuse, such as 210 of 200, stays exhausted with Remaining 0 and Percentage
    /// capped at 100.
    /// </summary>
    public bool IsExhausted => Used >= Limit;

    /// <summary>How full the bar is, 0–100.</summary>
    public double Percentage => Limit > 0
        ? Math.Min(Used * 100.0 / Limit, 100.0)
        : 0;

    /// <summary>The <c>used/limit</c> pair a usage list shows.</summary>
    public string Value => string.Format(Translator.SeldevexIntelligence_UsageBucketValue, Used, Limit);
}

/// <summary>
/// Turns the server-authoritative quota counters into the usage list. Nothing here counts
/// usage locally: the server owns the numbers.
/// </summary>
public static class IntelligenceUsage
{
    /// <summary>
    /// The general allowance bucket, used for the headline figure.
    /// </summary>
    public const string IntelligenceBucket = "intelligence";

    /// <summary>Bucket for the Ask Seldevex assistant.</summary>
    public const string AssistantBucket = "assistant";

    /// <summary>Bucket for Deep Mode voice commands.</summary>
    public const string VoiceBucket = "voice";

    /// <summary>
    /// Builds the usage list for the Seldevex Intelligence page from the server's counters.
    /// Returns an empty list when usage has not been fetched yet.
    /// </summary>
    public static IReadOnlyList<IntelligenceUsageItem> Describe(AiUsageStatusDto? usage)
    {
        // Null gives an empty list, so Headline also returns null until usage is fetched.
        if (usage is null)
        {
            return [];
        }

        // OrderBy is stable, so buckets of equal rank keep the server's order. This covers every
        // unknown bucket and any duplicates.
        return usage.Buckets
                    .Select(bucket => new IntelligenceUsageItem(bucket.Bucket, DisplayName(bucket.Bucket), bucket.Used, bucket.Limit))
                    .OrderBy(item => DisplayRank(item.Bucket))
                    .ToArray();
    }

    /// <summary>
    /// Features lead with the allowance the user actually feels day to day — asking the assistant
    /// and using voice — before the background intelligence jobs. Unknown buckets go last.
    /// </summary>
    private static readonly string[] DisplayOrder =
    [
        AssistantBucket,
        VoiceBucket,
        IntelligenceBucket,
        "summarize",
        "translate",
        "rewrite",
    ];

    private static int DisplayRank(string bucket)
    {
        var index = Array.IndexOf(DisplayOrder, bucket);
        // Unknown buckets all get rank 6, one past the last known entry, so they sort after every
        // known bucket.
        return index >= 0 ? index : DisplayOrder.Length;
    }

    /// <summary>
    /// The single headline number for the account-state chip on the offers card and page — the
    /// general Seldevex Intelligence allowance, when the server reports one.
    /// </summary>
    public static IntelligenceUsageItem? Headline(AiUsageStatusDto? usage)
        => Describe(usage).FirstOrDefault(item => item.Bucket == IntelligenceBucket);

    /// <summary>
    /// Matching is exact and case-sensitive, so a bucket named "Voice" falls through to its raw
    /// name.
    /// </summary>
    private static string DisplayName(string bucket) => bucket switch
    {
        IntelligenceBucket => Translator.SeldevexIntelligence_UsageBucketIntelligence,
        "summarize" => Translator.SeldevexIntelligence_UsageBucketSummarize,
        "rewrite" => Translator.SeldevexIntelligence_UsageBucketRewrite,
        "translate" => Translator.SeldevexIntelligence_UsageBucketTranslate,
        AssistantBucket => Translator.SeldevexIntelligence_UsageBucketAssistant,
        VoiceBucket => Translator.SeldevexIntelligence_UsageBucketVoice,
        // A bucket the server reports that this client does not know yet still shows up, raw — so a
        // server that outruns the app degrades to a raw bucket name rather than a missing meter.
        _ => bucket,
    };
}
